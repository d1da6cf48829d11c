/*
 * Manages route-count documents: it loads the delivery documents of a route and day, checks a
 * submitted count against them, saves it, and on the "APPLY" activity books stock transfers and a
 * sale for any shortfall. Every nested service receives this instance's SessionID, Connection and
 * Transaction, so all reads and writes share one connection and one transaction. Update stores the
 * header fields, then the details through the base class, then the referenced documents under the
 * new identity. Procesar runs Validar, then two transfers, then the sale, and finally writes the
 * sale id back onto the count. Daily closing per branch and PDF printing are separate entry
 * points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

using Miratix.Kernel.Common;
using Miratix.Business;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.Schemas;
using Miratix.Business.Ventas;
using Miratix.Kernel.General;
using Miratix.Business.Contabilidad;

using Microsoft.Reporting.WebForms;
using System.IO;
using Miratix.Business.Distribucion.Datasets;
using Miratix.Business.Inventario;
using ConceptoInfo = Miratix.Business.Inventario.ConceptoInfo;
using ConceptoService = Miratix.Business.Inventario.ConceptoService;


namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Document service for count headers and their detail lines. The constructor at the end passes
    /// the header table, the detail table, the document type and the key column to the base class.
    /// </summary>
    public class ConteoService : DocumentService<ConteoInfo, ConteoDetail>
    {


        /// <summary>
        /// Reads the candidate documents for a route, day and company from the table function
        /// fxConteosDocumentos and maps each row to a ConteoDocumento. Validar calls it to rebuild
        /// the expected lines. Any failure is rethrown as a BusinessException with the original as
        /// inner exception.
        /// </summary>
        public List<ConteoDocumento> LoadDocumentosConteo(int idRutaReparto, DateTime fecha, int idEmpresa)
        {
            List<ConteoDocumento> docs = null;

            try
            {
                FunctionSQL funcSQL = new FunctionSQL(DocumentSchema, "fxConteosDocumentos", Connection, Transaction);
                funcSQL.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = idRutaReparto;
                // The date is sent as a short-date string in the current culture, so its time of
                // day never reaches the function.
                funcSQL.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.ToShortDateString();
                funcSQL.Parameters.Add("@IdEmpresa", DbType.Int32).Value = idEmpresa;

                DataTable dataTable = new DataTable();
                funcSQL.Fill(dataTable);
                docs = DataTableUtils.ToList<ConteoDocumento>(dataTable);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener documentos para conteo",ex);
            }

            return docs;
        }

        /// <summary>
        /// Returns the documents already linked to a saved count. GetDetail uses it to refill
        /// DocumentosConteo.
        /// </summary>
        public List<ConteoDocumento> LoadDocumentosConteo(string idConteo)
        {
            List<ConteoDocumento> docs = null;

            try
            {
                FunctionSQL funcSQL = new FunctionSQL(DocumentSchema, "fxConteosDocumentosById", Connection, Transaction);
                funcSQL.Parameters.Add("@IdConteo", DbType.String).Value = idConteo;

                DataTable dataTable = new DataTable();
                funcSQL.Fill(dataTable);
                docs = DataTableUtils.ToList<ConteoDocumento>(dataTable);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener documentos para conteo", ex);
            }

            return docs;
        }

        /// <summary>
        /// Writes each referenced document line of a count through ConteosDocumentosINS, one call
        /// per element, in list order. An empty list writes nothing. A failure on any element stops
        /// the loop, and it surfaces as a BusinessException. Update calls it only after the base
        /// save, because it needs the saved count id.
        /// </summary>
        private void DocumentosConteoINS(string idConteo, List<ConteoDocumento> DocumentosConteo)
        {
            try
            {
                DocumentosConteo.ForEach(i =>
                {
                    // A new procedure object is built per element, so the parameter collection
                    // holds one set of values per call and never gathers duplicate names.
                    StoredProcedure spUpdate = new StoredProcedure(
                       this.DocumentSchema,
                       "ConteosDocumentosINS",
                       this.Connection,
                       this.Transaction);

                    spUpdate.Parameters.Add("@IdConteo", DbType.String).Value = idConteo;
                    spUpdate.Parameters.Add("@IdDocumentoRef", DbType.String).Value = i.IdDocumentoRef;
                    spUpdate.Parameters.Add("@FechaDocumentoRef", DbType.DateTime).Value = i.FechaDocumentoRef;
                    spUpdate.Parameters.Add("@IdTipoConteo", DbType.Int32).Value = i.IdTipoConteo;
                    spUpdate.Parameters.Add("@ReferenciaNum", DbType.Int32).Value = i.ReferenciaNum;
                    spUpdate.Parameters.Add("@IdProducto", DbType.Int32).Value = i.IdProducto;
                    spUpdate.Parameters.Add("@Cantidad", DbType.Decimal).Value = i.Cantidad;
                    spUpdate.Execute();
                    
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar documentos para conteo",ex);
            }
        }


        /// <summary>
        /// Throws when any route returned by RutasPendientesConteo for the branch and date still
        /// has IdStatus 0. CerrarConteo does not call this itself, so a caller that wants the check
        /// must run it before closing.
        /// </summary>
        public void ValidarCierreConteo(DateTime fecha, int idSucursal)
        {
            RutasRepartoService serviceRutaReparto = new RutasRepartoService(SessionID,Connection, Transaction);
            List<RutaConteoItem> rutas = serviceRutaReparto.RutasPendientesConteo(idSucursal, fecha);

            var pendientes = from r in rutas where r.IdStatus == 0 select r;

            if (pendientes.Count() > 0)
            {
                throw new BusinessException("Aún existen rutas sin procesar");
            }
        }

        /// <summary>
        /// Records the day's count closing for a branch through ConteosCierresINS, stamped with the
        /// session user and workstation. The date again loses its time through ToShortDateString.
        /// </summary>
        public void CerrarConteo(DateTime fecha, int idSucursal )
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure(
                                           this.DocumentSchema,
                                           "ConteosCierresINS",
                                           this.Connection,
                                           this.Transaction);

                spUpdate.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.ToShortDateString();
                spUpdate.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                spUpdate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                spUpdate.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                spUpdate.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al hacer el cierre de conteo", ex);
            }

        }

        /// <summary>
        /// Reverses a day's closing through ConteosCierresCNL with the same branch, date, user and
        /// workstation values that CerrarConteo sends.
        /// </summary>
        public void CancelarCierre(DateTime fecha, int idSucursal)
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure(
                                           this.DocumentSchema,
                                           "ConteosCierresCNL",
                                           this.Connection,
                                           this.Transaction);

                spUpdate.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.ToShortDateString();
                spUpdate.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                spUpdate.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                spUpdate.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
                spUpdate.Execute();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al hacer el cierre de conteo", ex);
            }

        }

        /// <summary>
        /// Stores the id of the sale created for a count's shortfall on that count. procVenta calls
        /// it only after the sale has been saved and activated.
        /// </summary>
        private void SetVenta(string IdConteo, string IdVenta)
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure(
                                            this.DocumentSchema,
                                            "ConteosSetVenta",
                                            this.Connection,
                                            this.Transaction);

                spUpdate.Parameters.Add("@IdConteo", DbType.String).Value = IdConteo;
                spUpdate.Parameters.Add("@IdVenta", DbType.String).Value = IdVenta;
                spUpdate.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error establecer el IdVenta en el conteo", ex);
            }

        }

        /// <summary>
        /// Guards processing in two steps. First it rejects a route already processed for the
        /// count's FechaAfectacion. Then it rebuilds the expected lines from that day's documents
        /// and requires each one to have a matching product and quantity in conteo.Details. The
        /// match ignores the count type, and extra lines in conteo.Details are not checked.
        /// </summary>
        public void Validar(ConteoInfo conteo)
        {
            if (IsRutaProcesada(conteo.IdRutaReparto, conteo.FechaAfectacion))
                throw new BusinessException("La ruta ya ha sido procesada previamente.");

            // The branch is loaded only for its IdCompany, which LoadDocumentosConteo needs as the
            // company filter.
            SucursalService suc = new SucursalService(SessionID, Connection, Transaction);
            SucursalInfo sucursal = new SucursalInfo();
            suc.GetDetail(conteo.IdSucursal, sucursal);

            //Solo validar los documentos del día
            List<ConteoDocumento> documentos = new List<ConteoDocumento>();
            documentos = LoadDocumentosConteo(conteo.IdRutaReparto, conteo.FechaAfectacion.Date, sucursal.IdCompany);

            //Convertimos los documentos a ConteoDetail list
            List<ConteoDetail> conteoDetail = new List<ConteoDetail>();
            conteoDetail = ToConteoDetail(documentos);

            //Validar si se modificaron los documentos
            foreach (ConteoDetail cd in conteoDetail)
            {
                // Example: documents for product 10 with quantities 5 and 3 group into one
                // expected line of 8. A detail for product 10 with Cantidad 8 passes, while
                // Cantidad 7 throws.
                if (!conteo.Details.Exists(x => x.IdProducto == cd.IdProducto & x.Cantidad == cd.Cantidad))
                    throw new BusinessException("Los pedidos se han modificado");
            }
        }

        /// <summary>
        /// Saves the count through Update, then queues it and moves it to step 1, using the
        /// identity returned by the save. A BusinessException propagates unchanged, and any other
        /// exception is wrapped.
        /// </summary>
        public ConteoInfo EnqueueConteo(ConteoInfo conteo)
        {
            try
            {
                conteo = this.Update(conteo); Enqueue(conteo.Identity);
                NextStep(conteo.Identity, 1);
                return conteo;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar el conteo", ex);
            }
        }
        
        /// <summary>
        /// Validar runs first, so a route that was already processed, or documents that have
        /// changed, stop processing before any transfer or sale is written. Lines whose type tag
        /// contains "CONT_VAL_RECH" go to the LLENOS warehouse. Lines whose tag contains "CONT_TAR"
        /// go to VACIOS. Lines with a shortfall are then sold. ApplyActivity is the caller.
        /// </summary>
        public void Procesar(ConteoInfo conteo)
        {
            Validar(conteo);

            procTraspaso(conteo, "CONT_VAL_RECH", "DISTRIBUTION_CONTEO_VALES_RECH", "Traspaso de vales rechazados", "llenos");
            procTraspaso(conteo, "CONT_TAR", "DISTRIBUTION_CONTEO_VACIOS", "Traspaso de tarimas por conteo", "vacios");      

            procVenta(conteo);
        }

        private void procEntrada(ConteoInfo conteo, string TAG, string conceptoCode, string observaciones, string destino)
        {
            IEnumerable<ConteoDetail> conteoRechazado = from det in conteo.Details where det.TipoConteo.TAG.Contains(TAG) select det;

            EntradaInfo entrada = new EntradaInfo();
            EntradaService entradaService = new EntradaService(SessionID, Connection, Transaction);
            MetaAlmacenService metaAlmacenService = new MetaAlmacenService(SessionID,Connection, Transaction);

            if (destino == "vacios")
                entrada.IdAlmacen = metaAlmacenService.Almacen(conteo.IdSucursal, "VACIOS");
            if (destino == "llenos")
                entrada.IdAlmacen = metaAlmacenService.Almacen(conteo.IdSucursal, "LLENOS");

            ConceptoInfo concepto = new ConceptoInfo();
            ConceptoService conceptoService = new ConceptoService(SessionID, Connection, Transaction);
            conceptoService.GetDetail(conteo.IdSucursal, conceptoCode, concepto);

            entrada.IdConcepto = concepto.Identity;
            entrada.Observaciones = "Entrada por diferencia en el conteo";
            entrada.IdSucursal = conteo.IdSucursal;
            entrada.Observaciones = observaciones;
            entrada.Referencia = conteo.Identity;

            foreach (ConteoDetail det in conteoRechazado)
            {
                 if ((det.Cantidad - det.Faltante) > 0) //Si hay vales llenos rechazados
                 {

                     EntradaDetail entradaDet = new EntradaDetail();
                     entradaDet.Cantidad = det.Cantidad - det.Faltante;
                     entradaDet.CostoUnitario = det.Producto.Articulo.ArticuloStock.CostoPromedio;
                     entradaDet.Flete = 0;
                     entradaDet.IdArticuloStock = det.Producto.Articulo.IdArticuloStock;
                     entradaDet.IdLote = 0;
                     entradaDet.IdUbicacion = 0;
                     entradaDet.IdUnidadMedida = det.Producto.Articulo.IdUnidadMedida;

                     entrada.Details.Add(entradaDet);
                 }
            }



            foreach (EntradaDetail ed in entrada.Details)
                ed.SetModified();

            if (entrada.Details.Count() > 0)
            {
                EntradaInfo entradaOut = new EntradaInfo();

                entradaOut = entradaService.Update(entrada);
                entradaService.Aplicar(entradaOut.Identity);
            }

        }

        /// <summary>
        /// Builds one transfer from the route's warehouse to the branch's LLENOS or VACIOS
        /// meta-warehouse, chosen by destino. A destino other than those two leaves the destination
        /// unset. Each detail whose type tag contains TAG becomes one transfer line, costed at the
        /// article's average cost. The transfer is saved and applied only when at least one line
        /// was added. The code reads TipoConteo and Producto.Articulo from each detail, so they
        /// must already be loaded, for example by MapDetails or ToConteoDetail.
        /// </summary>
        private void procTraspaso(ConteoInfo conteo, string TAG, string conceptoCode, string observaciones, string destino)
        {
            // Contains is a substring test, so any tag that includes TAG anywhere in it is
            // selected, not only an exact match.
            IEnumerable<ConteoDetail> conteoRechazado = from det in conteo.Details where det.TipoConteo.TAG.Contains(TAG) select det;

            TraspasoInfo traspaso = new TraspasoInfo();
            TraspasoService traspasoService = new TraspasoService(SessionID, Connection, Transaction);
            RutasRepartoInfo rutaRepartoInfo = new RutasRepartoInfo();
            RutasRepartoService rutasRepartoService = new RutasRepartoService(SessionID, Connection, Transaction);

            // This sets conteo.RutaReparto on the caller's object. procVenta later passes that
            // same object to GetDetail and reads the generic customer from it.
            conteo.RutaReparto = rutasRepartoService.GetDetailFromCache(conteo.IdRutaReparto);

            traspaso.IdAlmacenOrigen = conteo.RutaReparto.IdAlmacen;

            MetaAlmacenService metaAlmacenService = new MetaAlmacenService(SessionID, Connection, Transaction);

            if (destino == "vacios")
                traspaso.IdAlmacenDestino = metaAlmacenService.Almacen(conteo.IdSucursal, "VACIOS");
            if (destino == "llenos")
                traspaso.IdAlmacenDestino = metaAlmacenService.Almacen(conteo.IdSucursal, "LLENOS");

            ConceptoInfo concepto = new ConceptoInfo();
            ConceptoService conceptoService = new ConceptoService(SessionID, Connection, Transaction);
            // The concept is looked up by code within the count's branch, and its identity becomes
            // the transfer's IdConcepto.
            conceptoService.GetDetail(conteo.IdSucursal, conceptoCode, concepto);

            traspaso.IdConcepto = concepto.Identity;
            traspaso.IdSucursal = conteo.IdSucursal;
            traspaso.Observaciones = observaciones;
            traspaso.Referencia = conteo.Identity;

                foreach (ConteoDetail cd in conteoRechazado)
                {
                    TraspasoDetail td = new TraspasoDetail();
                    // A transfer sends the counted quantity (Conteo), not the documented quantity
                    // (Cantidad).
                    td.CantidadEnviada = cd.Conteo;
                    td.CostoUnitario = cd.Producto.Articulo.ArticuloStock.CostoPromedio;
                    td.Flete = 0;
                    td.IdArticuloStock = cd.Producto.Articulo.IdArticuloStock;
                    td.IdLote = 0;
                    td.IdUbicacion = 0;
                    td.IdUnidadMedida = cd.Producto.Articulo.IdUnidadMedida;
                    td.NumSerie = "";
                    // Partida nueva: sin el estado el traspaso se guarda sin ella
                    td.SetAdded();

                    traspaso.Details.Add(td);
                }



            if (traspaso.Details.Count() > 0) //Si se capturaron detalles
            {
                TraspasoInfo traspasoNew = new TraspasoInfo();

                // Aplicar takes the identity returned by Update, because the transfer built above
                // has no id until it is saved.
                traspasoNew = traspasoService.Update(traspaso);
                traspasoService.Aplicar(traspasoNew.Identity);
            }
        }


        /// <summary>
        /// Genera y activa la venta por los faltantes del conteo.
        /// </summary>
        /// <param name="conteo"></param>
        private void procVenta(ConteoInfo conteo)
        {
            VentaInfo venta = new VentaInfo();
            VentaService ventaService = new VentaService(SessionID, Connection, Transaction);


            // IdReferencia ties the sale back to the count that produced it.
            venta.IdReferencia = conteo.Identity;

            RutasRepartoService rutasRepartoService = new RutasRepartoService(SessionID, Connection, Transaction);
            rutasRepartoService.GetDetail(conteo.IdRutaReparto, conteo.RutaReparto);
            // The sale is billed to the route's generic customer. Price calculation below uses the
            // same customer.
            venta.IdCliente = conteo.RutaReparto.IdClienteGenerico;
            venta.IdVendedor = 0;
            venta.IdTerminal = 0;
            venta.CondicionesPago = "E";
            venta.IdListaPrecio = 0;
            venta.Observaciones = "Venta por diferencia en el conteo";
            venta.OrdenCompra = "";
            // The header quantity is the count's total Faltante. Only lines with a positive
            // Faltante become sale lines.
            venta.TotalCantidad = conteo.Faltante;

            Ventas.SucursalService sucursalService = new Ventas.SucursalService(SessionID, Connection, Transaction);
            Ventas.SucursalInfo sucursalInfo = new Ventas.SucursalInfo();
            sucursalService.GetDetail(conteo.IdSucursal, sucursalInfo);

            DivisaService divisaService = new DivisaService(SessionID, Connection, Transaction);
            DivisaInfo divisaInfo = new DivisaInfo();
            // The currency is the one configured for the branch's company, at a fixed exchange
            // rate of 1.
            divisaInfo = divisaService.GetDetailByEmpresa(sucursalInfo.IdCompany);

            venta.IdDivisa = divisaInfo.Identity;
            venta.TipoCambio = 1;
            venta.Flete = 0;
            venta.Comision = 0;
            venta.IdOrigen = 1;
            venta.IdAlmacen = 0;

            UnidadNegocioService unidadNegocioService = new UnidadNegocioService(SessionID, Connection, Transaction);
            UnidadNegocioInfo unidadNegocioInfo = new UnidadNegocioInfo();

            List<UnidadNegocioItem> un = new List<UnidadNegocioItem>();
            // The first business unit returned for the branch and the current user is used. An
            // empty list makes un[0] throw ArgumentOutOfRangeException, and nothing in procVenta
            // catches it.
            un = unidadNegocioService.LoadList(conteo.IdSucursal, Session.User.Identity);
            venta.IdUnidadNegocio = un[0].ID;

            venta.IdCaja = 0;


            // Each detail with Faltante above zero becomes one sale line for that shortfall. Zero
            // or negative shortfalls are skipped.
            foreach (ConteoDetail cd in conteo.Details)
            {
                if (cd.Faltante > 0) //Si hay faltantes
                {
                    VentaArticuloDetail details = new VentaArticuloDetail();
                    details.Cantidad = cd.Faltante;
                    details.CantidadDevolucion = 0;
                    ProductosService productoService = new ProductosService(SessionID, Connection, Transaction);
                    // The product is reloaded into the detail's own Producto object before its
                    // article code, name and unit are read.
                    productoService.GetDetail(cd.IdProducto,cd.Producto);
                    details.Codigo = cd.Producto.Articulo.Code;
                    details.Descripcion = cd.Producto.Articulo.Nombre;
                    details.IdArticulo = cd.Producto.IdArticulo;
                    details.IdPromocion = 0;
                    details.IdUnidadMedida = cd.Producto.Articulo.IdUnidadMedida;

                    ArticuloService artService = new ArticuloService(SessionID, Connection, Transaction);
                    PrecioInfo precio = new PrecioInfo();

                    // Discounts, taxes and the base unit price come from CalcularPrecio for the
                    // article, the generic customer, the company and the branch's sales zone.
                    precio = artService.CalcularPrecio(
                       details.IdArticulo,
                       venta.IdCliente,
                       sucursalInfo.IdCompany,
                       sucursalInfo.IdZonaVenta);

                    details.Descuentos = precio.Descuentos;
                    details.Impuestos = precio.Impuestos;
                    details.PrecioUnitario = precio.PrecioBase;

                    venta.Details.Add(details);
                }
            }

            // Each line is flagged as modified before the save.
            foreach (VentaArticuloDetail vd in venta.Details)
                vd.SetModified();

            // When no line has a shortfall, no sale is created and IdVenta is not set here.
            // CancelActivity then finds nothing to cancel. Otherwise the sale is saved, activated
            // and linked to the count, in that order.
            if (venta.Details.Count() > 0) //Si se capturaron detalles
            { 
                VentaInfo vn = new VentaInfo();

                vn = ventaService.Update(venta);
                ventaService.Activate(vn.Identity);

                SetVenta(conteo.Identity, vn.Identity);
            }

        }

        //Convierte lo documentos a conteo detail
        public List<ConteoDetail> ToConteoDetail(List<ConteoDocumento> conteosDocumentos)
        {
            List<ConteoDetail> detail = new List<ConteoDetail>();

            var agrupado = from a in conteosDocumentos group a by new {a.IdTipoConteo, a. CodigoTipoConteo, a.TAG, a.NombreConteo, a. IdProducto, a.CodigoProducto, a.DescripcionProducto} into g 
                           select new {g.Key.IdTipoConteo, g.Key.CodigoTipoConteo, g.Key.TAG, g.Key.NombreConteo, g.Key.IdProducto,g.Key.CodigoProducto, g.Key.DescripcionProducto, 
                               cant = g.Sum(x => x. Cantidad),
                               cantVta = g.Sum(x => x.CantidadVta)
                           };

            try
            {
                foreach (var a in agrupado)
                {
                    ConteoDetail d = new ConteoDetail();
                    d.IdTipoConteo = a.IdTipoConteo;
                    d.IdProducto = a.IdProducto;
                    d.Cantidad = a.cant;
                    d.CantidadVta = a.cantVta;
                    d.Codigo = a.CodigoProducto;
                    d.Nombre = a.DescripcionProducto;
                    
                    // The type and product are fetched once per group, so a large document set
                    // means two lookups per resulting line.
                    TipoConteoService t = new TipoConteoService(SessionID, Connection, Transaction);
                    TipoConteoInfo tipo = new TipoConteoInfo();
                    t.GetDetail(a.IdTipoConteo, tipo);


                    d.TipoConteo = tipo;

                    ProductosService p = new ProductosService(SessionID, Connection, Transaction);

                    ProductosInfo pd = new ProductosInfo();
                    p.GetDetail(a.IdProducto, pd);

                    d.Producto = pd;

                    d.CantidadBase = d.Cantidad * d.Producto.Articulo.UnidadMedida.Factor;
                    d.CantidadVtaBase = d.CantidadVta * d.Producto.Articulo.UnidadMedida.Factor;

                    detail.Add(d);
                }
            } catch (Exception ex)
            {
                throw new BusinessException("Error al convertir conteoDocumentos a conteoDetail", ex);
            }
            

            return detail;
        }

        /// <summary>
        /// Asks fxRutaProcesada whether the route was already processed for the given date. The
        /// scalar is unboxed directly to bool, so a null or DBNull result throws, and that surfaces
        /// as a BusinessException.
        /// </summary>
        public bool IsRutaProcesada(int idRutaReparto, DateTimeOffset fechaCobro)
        {
            bool rutaProcesada = false;

            try
            {
                FunctionSQL funcSQL = new FunctionSQL(DocumentSchema, "fxRutaProcesada", Connection, Transaction);
                funcSQL.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = idRutaReparto;
                funcSQL.Parameters.Add("@FechaCobro", DbType.DateTimeOffset).Value = fechaCobro;
                rutaProcesada = (bool)funcSQL.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener informacion del conteo", ex);
            }

            return rutaProcesada;
        }

        /// <summary>
        /// Imprime el reporte en pdf correspondiente
        /// </summary>
        /// <param name="sessionID">Guid de la sesion</param>
        /// <param name="conteo">Conteo a imprimir.</param>
        /// <returns>Arreglo de bytes con el archivo pdf generado.</returns>
        public byte[] ToPdf(Guid sessionID, ConteoInfo conteo)
        {
            try
            {
                // Builds a PDF in three steps. The branch's "CONTEO" format is loaded as an RDLC
                // definition, SetPrintInfo attaches the data, and the report is rendered in
                // memory. Any failure is wrapped in a BusinessException.
                LocalReport report = new LocalReport();
                
                //Obtiene el reporte Rpt de base de datos
                FormatoService formatoService = new FormatoService(this.SessionID, this.Connection, this.Transaction);
                FormatoInfo formato = new FormatoInfo();
                formatoService.GetDetail(conteo.IdSucursal,"CONTEO", formato);

                UTF8Encoding encoding = new UTF8Encoding();
                // The stored format is raw bytes that are decoded as UTF-8 text before
                // LoadReportDefinition reads them as report XML.
                string xmlpackageString = encoding.GetString(formato.Archivo.Content);

                //convierte el Rpt de string a XML
                StringReader layout = new System.IO.StringReader(xmlpackageString);
                
                //Carga el Rpt/layout a RDLC
                report.LoadReportDefinition(layout);

                //Obtiene y asigna los parametros (campos) del reporte RDLC
                SetPrintInfo(conteo, report);
                report.Refresh();
                
                //Convierte y guarda el RDLC a PDF
                string mimeType, encoding1, filenameExtension;
                string[] stream;
                Warning[] warnings;
                // Landscape letter page: 11 by 8.5 inches with half-inch margins on every side.
                string deviceInfo = "<DeviceInfo>" +
                @"  <OutputFormat>PDF</OutputFormat>" +
                @"  <PageWidth>11in</PageWidth>" +
                @"  <PageHeight>8.5in</PageHeight>" +
                @"  <MarginTop>0.5in</MarginTop>" +
                @"  <MarginLeft>0.5in</MarginLeft>" +
                @"  <MarginRight>0.5in</MarginRight>" +
                @"  <MarginBottom>0.5in</MarginBottom>" +
                @"</DeviceInfo>";
                // The MIME type, encoding, extension, stream ids and warnings are returned by
                // Render but not used. Only the bytes are returned.
                byte[] renderedBytes = report.Render(@"PDF", deviceInfo, out mimeType, out encoding1, out filenameExtension, out stream, out warnings);

                return renderedBytes;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error el conteo a pdf", ex);
            }
        }

        /// <summary>
        /// Asigna los parametros a los campos del reporte RDLC
        /// </summary>
        /// <param name="report">RLCD</param>
        protected void SetPrintInfo(ConteoInfo conteo, LocalReport report)
        {
            ConteoDataTable dataTable = new ConteoDataTable();
            
            RutasRepartoInfo routeInfo = new RutasRepartoInfo();
            RutasRepartoService routeService = new RutasRepartoService(SessionID, Connection, Transaction);
            // This overwrites the route on the count being printed, and the route code is copied
            // to every row.
            conteo.RutaReparto = routeService.GetDetailFromCache(conteo.IdRutaReparto);

            //Obtiene los detalles de la consulta y los inserta el el table adapter
            foreach (ConteoDetail detail in conteo.Details)
            {
                ConteoRow row = dataTable.NewConteoRow();
                row.Ruta = conteo.RutaReparto.Code;

                TipoConteoInfo tipoConteoInfo = new TipoConteoInfo();
                TipoConteoService tipoConteoService = new TipoConteoService(SessionID, Connection, Transaction);
                // Both TipoConteo and Producto on each detail are replaced by the loaded objects,
                // so printing also changes the in-memory count.
                detail.TipoConteo = tipoConteoService.GetDetailFromCache(detail.IdTipoConteo);

                row.CodigoTipoConteo = detail.TipoConteo.Code;
                row.Descripcion = detail.TipoConteo.Descripcion;

                ProductosInfo productosInfo = new ProductosInfo();
                ProductosService productosService = new ProductosService(SessionID, Connection, Transaction);
                detail.Producto = productosService.GetDetailFromCache(detail.IdProducto);

                row.CodigoProducto = detail.Producto.Code;
                row.DescripcionProducto = detail.Producto.Articulo.Nombre;
                row.Factor = detail.Producto.Articulo.UnidadMedida.Factor;

                //Para reporte generals
                row.Cantidad = detail.Cantidad;
                row.Conteo = detail.Conteo;
                row.Faltante = detail.Faltante;

                Empaquetado empaque = new Empaquetado(row.Cantidad, row.Factor);
                row.CantidadCajas = empaque.Cajas;
                row.CantidadBotellas = empaque.Unidades;

                Empaquetado empaque2 = new Empaquetado(row.Conteo, row.Factor);
                row.ConteoCajas = empaque2.Cajas;
                row.ConteoBotellas = empaque2.Unidades;

                Empaquetado empaque3 = new Empaquetado(row.Faltante, row.Factor);
                row.FaltanteCajas = empaque3.Cajas;
                row.FaltanteBotellas = empaque3.Unidades;


                dataTable.Rows.Add(row);
            }

            // Each view filters the same table, so a row shows up in the view whose condition its
            // CodigoTipoConteo satisfies.
            DataView catalogo1 = new DataView(dataTable, "CodigoTipoConteo='PLASTICO'", "", DataViewRowState.CurrentRows);
            DataView catalogo2 = new DataView(dataTable, "CodigoTipoConteo='TARIMA'", "", DataViewRowState.CurrentRows);
            DataView catalogo3 = new DataView(dataTable, "CodigoTipoConteo<>'PLASTICO' and  CodigoTipoConteo<>'TARIMA'", "", DataViewRowState.CurrentRows);

            report.DataSources.Add(new ReportDataSource("Conteo", catalogo3));
            report.DataSources.Add(new ReportDataSource("Tarimas", catalogo2));
            report.DataSources.Add(new ReportDataSource("Plasticos", catalogo1));
        }

        /// <summary>
        /// The shorter constructors chain to the full one. Connection and transaction default to
        /// null when they are not given.
        /// </summary>
        internal ConteoService()
            : this(Guid.Empty)
        { }

        public ConteoService(Guid sessionID)
            : this(sessionID, null)
        { }

        public ConteoService(Guid sessionID, System.Data.IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        /// <summary>
        /// The base class is given the schema, the header table "Conteos", the detail table
        /// "ConteosDet", the count document type and IdConteo as the key column.
        /// </summary>
        public ConteoService(Guid sessionID, IDbConnection connection, System.Data.IDbTransaction transaction)
            : base(DistribucionData.Schema,
            "Conteos",
            "ConteosDet",
            DistribucionData.DOCTYPE_CONTEO,
            ConteoInfo.Columns.IdConteo.ToString(),
            sessionID)
        { Connection = connection; Transaction = transaction; }

        #region Services Overrides

        public override ConteoInfo Create()
        {
            return new ConteoInfo();
        }
        
        /// <summary>
        /// Loads the header through the base class, then copies the count-specific columns from
        /// DocInfo. The decimal and date columns are cast directly, so a DBNull in any of them
        /// throws InvalidCastException. IdVenta and ContenedorConteo go through ToString, so DBNull
        /// becomes an empty string, which CancelActivity treats as "no sale".
        /// </summary>
        public override ConteoInfo GetDetail(string documentId)
        {

            ConteoInfo conteo = base.GetDetail(documentId);
            conteo.FechaAfectacion = (DateTimeOffset)DocInfo[ConteoInfo.Columns.FechaAfectacion.ToString()];
            conteo.IdRutaReparto = (int)DocInfo[ConteoInfo.Columns.IdRutaReparto.ToString()];
            conteo.Contenedor = (decimal)DocInfo[ConteoInfo.Columns.Contenedor.ToString()];
            conteo.ContenedorConteo = DocInfo[ConteoInfo.Columns.ContenedorConteo.ToString()].ToString();
            conteo.ContenedorFaltante = (decimal)DocInfo[ConteoInfo.Columns.ContenedorFaltante.ToString()];
            conteo.IdVenta = DocInfo[ConteoInfo.Columns.IdVenta.ToString()].ToString();
            conteo.FechaVenta = (DateTime)DocInfo[ConteoInfo.Columns.FechaVenta.ToString()];

            conteo.DocumentosConteo = LoadDocumentosConteo(documentId); 
            return conteo;
        }

        /// <summary>
        /// After the base mapping, each detail gets its product and count type plus the code, name
        /// and base quantities derived from them. procTraspaso and printing depend on these.
        /// </summary>
        protected override void MapDetails(ConteoInfo document, DataTable details)
        {
            base.MapDetails(document, details);

            foreach (ConteoDetail detalle in document.Details)
            {

                ProductosService productoService = new ProductosService(SessionID, Connection, Transaction);

                detalle.Producto = productoService.GetDetailFromCache(detalle.IdProducto);

                TipoConteoService tipoService = new TipoConteoService(SessionID, Connection, Transaction);

                detalle.TipoConteo = tipoService.GetDetailFromCache(detalle.IdTipoConteo);

                detalle.Codigo = detalle.Producto.Code;

                detalle.Nombre = detalle.Producto.Articulo.Nombre;

                // Base quantity equals quantity times the unit factor. For example, 2 at a factor
                // of 12 gives 24.
                detalle.CantidadBase = detalle.Cantidad * detalle.Producto.Articulo.UnidadMedida.Factor;

                detalle.CantidadVtaBase = detalle.CantidadVta * detalle.Producto.Articulo.UnidadMedida.Factor;

            }

        }

        /// <summary>
        /// The header-specific parameters are added to SPUpdate before base.Update runs, so they
        /// travel with the base header save. The referenced documents are inserted afterwards under
        /// the identity returned by that save, taken from the input count's DocumentosConteo list.
        /// </summary>
        public override ConteoInfo Update(ConteoInfo conteo)
        {
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.IdRutaReparto, DbType.Int32).Value = conteo.IdRutaReparto;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.Cantidad, DbType.Decimal).Value = conteo.Cantidad;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.Conteo, DbType.Decimal).Value = conteo.Conteo;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.Faltante, DbType.Decimal).Value = conteo.Faltante;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.Contenedor, DbType.Decimal).Value = conteo.Contenedor;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.ContenedorConteo, DbType.String).Value = conteo.ContenedorConteo;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.ContenedorFaltante, DbType.Decimal).Value = conteo.ContenedorFaltante;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.IdVenta, DbType.String).Value = conteo.IdVenta;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.FechaVenta, DbType.DateTime).Value = conteo.FechaVenta;
            this.SPUpdate.Parameters.Add("@" + ConteoInfo.Columns.FechaAfectacion, DbType.DateTimeOffset).Value = conteo.FechaAfectacion;

            ConteoInfo conteoInfo = base.Update(conteo);

            DocumentosConteoINS(conteoInfo.Identity, conteo.DocumentosConteo);

            return conteoInfo;
        }

        public override ConteoDetail CreateDetail()
        {
            return new ConteoDetail();
        }

        /// <summary>
        /// Saves one detail line through ConteosDetUPD. It sends the line id as an input-output
        /// parameter, together with the parent count id and the header's FechaSys.
        /// </summary>
        protected override void UpdateDetail(ConteoInfo document, ConteoDetail docDetail)
        {
            StoredProcedure spUpdate = new StoredProcedure(
                Data.DistribucionData.Schema,
                "ConteosDetUPD",
                Connection,
                Transaction
            );

            spUpdate.Parameters.Add("@" + ConteoDetail.Columns.ID, DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            spUpdate.Parameters.Add("@" + ConteoInfo.Columns.IdConteo, DbType.String).Value = document.Identity;
            spUpdate.Parameters.Add("@" + DbInfo.Columns.FechaSys, DbType.DateTime).Value = document.FechaSys;
            spUpdate.Parameters.Add("@" + ConteoDetail.Columns.IdTipoConteo, DbType.Int32).Value = docDetail.IdTipoConteo;
            spUpdate.Parameters.Add("@" + ConteoDetail.Columns.IdProducto, DbType.Int32).Value = docDetail.IdProducto;
            spUpdate.Parameters.Add("@" + ConteoDetail.Columns.Cantidad, DbType.Decimal).Value = docDetail.Cantidad;
            spUpdate.Parameters.Add("@" + ConteoDetail.Columns.Conteo, DbType.Decimal).Value = docDetail.Conteo;
            spUpdate.Parameters.Add("@" + ConteoDetail.Columns.Faltante, DbType.Decimal).Value = docDetail.Faltante;

            spUpdate.Execute();
        }

        /// <summary>
        /// Only the "APPLY" activity does any work. It runs Procesar on a fresh service that shares
        /// this session, connection and transaction, so the transfers and the sale join the same
        /// transaction. Any other tag does nothing.
        /// </summary>
        protected override void ApplyActivity(ConteoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "APPLY")
            {
                ConteoService conteoService = new ConteoService(SessionID, Connection, Transaction);
                conteoService.Procesar(document);
            }
        }

        /// <summary>
        /// Undoing "APPLY" steps the linked sale back and deactivates it, but only when the count
        /// holds a non-blank IdVenta.
        /// </summary>
        protected override void CancelActivity(ConteoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "APPLY")
            {
                //Cancela la venta generada por el conteo
                if (document.IdVenta.Trim() != string.Empty)
                {
                    VentaService ventaService = new VentaService(SessionID, Connection, Transaction);

                    ventaService.PreviousStep(document.IdVenta);
                    ventaService.Deactivate(document.IdVenta);

                }
            }
        }
        
        #endregion
        
    }
}

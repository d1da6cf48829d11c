/*
 * Reads, saves and drives the workflow of vale documents through the generic DocumentService base,
 * which is configured in the constructor with the Distribution schema, the Vales and ValesDet
 * tables, the document type code and the IdVale key. GetDetail lets the base load the header and
 * lines, maps the vale-specific columns, attaches cached client and route data, then loads
 * per-line taxes. Update and UpdateDetail add vale-specific parameters to the stored procedures
 * and then save the tax summary and line taxes. Workflow activities are routed by tag to the
 * physical-load service or to an inventory transfer, and CancelActivity reverses each of them.
 * Every helper service is built with this instance's session, connection and transaction, so all
 * its work joins the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Business.Contabilidad;
using Miratix.Business.Distribucion;
using Miratix.Business.Inventario;
using ConceptoInfo = Miratix.Business.Inventario.ConceptoInfo;
using ConceptoService = Miratix.Business.Inventario.ConceptoService;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Distribucion
{
    public class ValeService : DocumentService<ValeInfo, ValeDetail>
    {
        #region Métodos privados
        /// <summary>
        /// Builds and applies an inventory transfer for an accepted vale, moving every line from
        /// the delivery route's warehouse to the branch warehouse resolved under the key "VALES".
        /// Each line must have Producto loaded down to Articulo.ArticuloStock, which MapDetails
        /// does only for lines with IdProducto greater than 0. A vale with no lines produces no
        /// transfer.
        /// </summary>
        private void procTraspaso(ValeInfo vale)
        {
            TraspasoInfo traspaso = new TraspasoInfo();
            TraspasoService service = new TraspasoService(this.SessionID, this.Connection, this.Transaction);
            RutasRepartoInfo ruta = new RutasRepartoInfo();
            RutasRepartoService rutasService = new RutasRepartoService(this.SessionID, this.Connection, this.Transaction);

            // The origin warehouse comes from the cached delivery route of the vale.
            ruta = rutasService.GetDetailFromCache(vale.IdRutaReparto);
            traspaso.IdAlmacenOrigen = ruta.IdAlmacen;
            MetaAlmacenService metaService = new MetaAlmacenService(this.SessionID, this.Connection, this.Transaction);
            traspaso.IdAlmacenDestino = metaService.Almacen(vale.IdSucursal, "VALES");
            ConceptoInfo concepto = new ConceptoInfo();
            ConceptoService conceptoService = new ConceptoService(this.SessionID, this.Connection, this.Transaction);
            // The concept is looked up by branch and key and written into the concepto instance
            // passed in, whose Identity is read on the next line.
            conceptoService.GetDetail(vale.IdSucursal,"DISTRIBUTION_ACEPTAR_VALE", concepto, false);
            traspaso.IdConcepto = concepto.Identity;
            traspaso.IdSucursal = vale.IdSucursal;
            // The transfer carries the vale's identity as its reference.
            traspaso.Referencia = vale.Identity;
            TraspasoDetail detail;
            foreach (ValeDetail valeDet in vale.Details)
            {
                detail = new TraspasoDetail();
                detail.CantidadEnviada = valeDet.Cantidad;
                // Lines are valued at the article's average cost, with zero freight, no lot, no
                // location and an empty serial number.
                detail.CostoUnitario = valeDet.Producto.Articulo.ArticuloStock.CostoPromedio;
                detail.Flete = decimal.Zero;
                detail.IdArticuloStock = valeDet.Producto.Articulo.IdArticuloStock;
                detail.IdLote = 0;
                detail.IdUbicacion = 0;
                detail.IdUnidadMedida = valeDet.Producto.Articulo.IdUnidadMedida;
                detail.NumSerie = "";
                traspaso.Details.Add(detail);
            }
            // Every line added above is flagged as modified before the transfer service saves it.
            foreach (TraspasoDetail det in traspaso.Details)
            {
                det.SetModified();
            }
            // When the vale has no lines, nothing is saved and nothing is applied.
            if (traspaso.Details.Count() > 0)
            {
                TraspasoInfo info = new TraspasoInfo();
                info = service.Update(traspaso);
                // Aplicar uses the identity from the object that Update returns, not from the
                // traspaso built here.
                service.Aplicar(info.Identity);
            }
        }
        /// <summary>
        /// Returns, as a string, the transfer id that the database function finds for a vale;
        /// CancelActivity uses it to reverse the transfer made on ACEPTAR. Any failure is wrapped
        /// with the vale id.
        /// </summary>
        private string getTraspasoVale(string idVale)
        {
            try
            {
                string result = string.Empty;
                FunctionSQL fun = new FunctionSQL("Distribution", "fxTraspasoValeId", this.Connection, this.Transaction);
                fun.Parameters.Add("@IdVale", System.Data.DbType.String).Value = idVale;
                result = fun.GetScalar().ToString();
                return result;
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al obtener el traspaso de la carga del vale. " + idVale, exc);
            }
        }
        #endregion Métodos privados

        /// <summary>
        /// The stored connection and transaction are shared with every service this class creates;
        /// the shorter overloads pass null for the ones they omit.
        /// </summary>
        public ValeService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Distribution", "Vales", "ValesDet", "DISTRIBUTION_VALES", "IdVale", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        
        public ValeService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null) { }

        public ValeService(Guid sessionID)
            : this(sessionID, null) { }

        /// <summary>
        /// Uses Guid.Empty as the session id.
        /// </summary>
        internal ValeService() : this(Guid.Empty) { }

        public override ValeInfo Create()
        {
            return new ValeInfo();
        }

        /// <summary>
        /// The base call loads the header into DocInfo and the lines into Details; each direct cast
        /// below needs a non-null value of exactly that type, so a DBNull column throws
        /// InvalidCastException. IdDocumentoRef, IdFactura and IdVenta use ToString, so a DBNull
        /// value there becomes an empty string.
        /// </summary>
        public override ValeInfo GetDetail(String documentId)
        {
            ValeInfo document = base.GetDetail(documentId);
            document.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            document.IdValeTipo = (int)DocInfo["IdValeTipo"];
            document.IdDocumentoRef = DocInfo["IdDocumentoRef"].ToString();
            document.FechaDocumentoRef = (DateTime)DocInfo["FechaDocumentoRef"];
            document.IdCliente = (int)DocInfo["IdCliente"];
            document.IdEmpleadoPreventa = (int)DocInfo["IdEmpleadoPreventa"];
            document.IdEmpleadoReparto = (int)DocInfo["IdEmpleadoReparto"];
            document.IdRutaPreventa = (int)DocInfo["IdRutaPreventa"];
            document.IdRutaReparto = (int)DocInfo["IdRutaReparto"];
            document.FechaCarga = (DateTime)DocInfo["FechaCarga"];
            document.FechaEntrega = (DateTime)DocInfo["FechaEntrega"];
            document.FechaVencimiento = (DateTime)DocInfo["FechaVencimiento"];
            document.FechaLiquidacion = (DateTime)DocInfo["FechaLiquidacion"];
            document.HoraInicio = (DateTimeOffset)DocInfo["HoraInicio"];
            document.HoraFin = (DateTimeOffset)DocInfo["HoraFin"];
            document.IdListaPrecio = (int)DocInfo["IdListaPrecio"];
            document.IdTipoCaptura = (int)DocInfo["IdTipoCaptura"];
            document.Prorrogas = (int)DocInfo["Prorrogas"];
            document.Pagos = (int)DocInfo["Pagos"];
            document.IdOrigen = (int)DocInfo["IdOrigen"];
            document.IdFactura = DocInfo["IdFactura"].ToString();
            document.FechaFactura = (DateTime)DocInfo["FechaFactura"];
            document.IdVenta = DocInfo["IdVenta"].ToString();
            document.FechaVenta = (DateTime)DocInfo["FechaVenta"];
            //Totales
            document.IdDivisa = (int)DocInfo["IdDivisa"];
            document.TipoCambio = (decimal)DocInfo["TipoCambio"];
            document.Flete = (decimal)DocInfo["Flete"];
            document.Comision = (decimal)DocInfo["Comision"];
            document.IdWorkFlowStep = (int)DocInfo["IdWorkflowStep"];

            // Client and route are looked up only for positive ids; otherwise these properties
            // keep whatever value the base or Create gave them.
            if (document.IdCliente > 0)
            {
                ClienteService clienteService = new ClienteService(this.SessionID, this.Connection, this.Transaction);
                document.Cliente = clienteService.GetDetailFromCache(document.IdCliente);
            }
            if (document.IdRutaReparto > 0)
            {
                RutasRepartoService rutasRepartoService = new RutasRepartoService(this.SessionID, this.Connection, this.Transaction);
                document.RutaReparto = rutasRepartoService.GetDetailFromCache(document.IdRutaReparto);
            }

            // Taxes are loaded last because they are matched to lines by detail ID, so Details
            // must already be populated.
            LoadImpuestosDetail(document);

            return document;
        }

        /// <summary>
        /// Appends the vale header columns and totals to SPUpdate and then calls base.Update. The
        /// totals are sent exactly as they are held on the vale and are not recalculated here.
        /// </summary>
        public override ValeInfo Update(ValeInfo vale)
        {
            SPUpdate.Parameters.Add("@FechaAfectacion", System.Data.DbType.DateTimeOffset).Value = vale.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdValeTipo", System.Data.DbType.Int32).Value = vale.IdValeTipo;
            SPUpdate.Parameters.Add("@IdDocumentoRef", System.Data.DbType.String).Value = vale.IdDocumentoRef;
            SPUpdate.Parameters.Add("@FechaDocumentoRef", System.Data.DbType.DateTime).Value = vale.FechaDocumentoRef;
            SPUpdate.Parameters.Add("@IdCliente", System.Data.DbType.Int32).Value = vale.IdCliente;
            SPUpdate.Parameters.Add("@IdEmpleadoPreventa", System.Data.DbType.Int32).Value = vale.IdEmpleadoPreventa;
            SPUpdate.Parameters.Add("@IdEmpleadoReparto", System.Data.DbType.Int32).Value = vale.IdEmpleadoReparto;
            SPUpdate.Parameters.Add("@IdRutaPreventa", System.Data.DbType.Int32).Value = vale.IdRutaPreventa;
            SPUpdate.Parameters.Add("@IdRutaReparto", System.Data.DbType.Int32).Value = vale.IdRutaReparto;
            SPUpdate.Parameters.Add("@FechaCarga", System.Data.DbType.DateTime).Value = vale.FechaCarga;
            SPUpdate.Parameters.Add("@FechaEntrega", System.Data.DbType.DateTime).Value = vale.FechaEntrega;
            SPUpdate.Parameters.Add("@FechaVencimiento", System.Data.DbType.DateTime).Value = vale.FechaVencimiento;
            SPUpdate.Parameters.Add("@FechaLiquidacion", System.Data.DbType.DateTime).Value = vale.FechaLiquidacion;
            SPUpdate.Parameters.Add("@HoraInicio", System.Data.DbType.DateTimeOffset).Value = vale.HoraInicio;
            SPUpdate.Parameters.Add("@HoraFin", System.Data.DbType.DateTimeOffset).Value = vale.HoraFin;
            SPUpdate.Parameters.Add("@IdListaPrecio", System.Data.DbType.Int32).Value = vale.IdListaPrecio;
            SPUpdate.Parameters.Add("@IdTipoCaptura", System.Data.DbType.Int32).Value = vale.IdTipoCaptura;
            SPUpdate.Parameters.Add("@Prorrogas", System.Data.DbType.Int32).Value = vale.Prorrogas;
            SPUpdate.Parameters.Add("@Pagos", System.Data.DbType.Int32).Value = vale.Pagos;
            SPUpdate.Parameters.Add("@IdOrigen", System.Data.DbType.Int32).Value = vale.IdOrigen;
            SPUpdate.Parameters.Add("@IdFactura", System.Data.DbType.String).Value = vale.IdFactura;
            SPUpdate.Parameters.Add("@FechaFactura", System.Data.DbType.DateTime).Value = vale.FechaFactura;
            SPUpdate.Parameters.Add("@IdVenta", System.Data.DbType.String).Value = vale.IdVenta;
            SPUpdate.Parameters.Add("@FechaVenta", System.Data.DbType.DateTime).Value = vale.FechaVenta;
            
            SPUpdate.Parameters.Add("@TotalCantidad", System.Data.DbType.Decimal).Value = vale.TotalCantidad;
            SPUpdate.Parameters.Add("@IdDivisa", System.Data.DbType.Int32).Value = vale.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", System.Data.DbType.Decimal).Value = vale.TipoCambio;
            SPUpdate.Parameters.Add("@SubTotal", System.Data.DbType.Decimal).Value = vale.SubTotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", System.Data.DbType.Decimal).Value = vale.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", System.Data.DbType.Decimal).Value = vale.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Descuentos", System.Data.DbType.Decimal).Value = vale.Descuentos;
            SPUpdate.Parameters.Add("@Flete", System.Data.DbType.Decimal).Value = vale.Flete;
            SPUpdate.Parameters.Add("@Comision", System.Data.DbType.Decimal).Value = vale.Comision;
            SPUpdate.Parameters.Add("@Total", System.Data.DbType.Decimal).Value = vale.Total;

            ValeInfo result = base.Update(vale);
            // The tax summary is keyed by the identity and FechaSys of the saved result, but the
            // tax list itself comes from the vale passed in.
            SaveImpuestos(result, vale.Impuestos);
            return result;
        }

        public override ValeDetail CreateDetail()
        {
            return new ValeDetail();
        }

        protected override void UpdateDetail(ValeInfo document, ValeDetail docDetail)
        {
            StoredProcedure SPUpdateDetail = new StoredProcedure("Distribution", "ValesDetUPD", this.Connection, this.Transaction);
            SPUpdateDetail.Parameters.Add("@ID", System.Data.DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
            SPUpdateDetail.Parameters.Add("@IdVale", System.Data.DbType.String).Value = document.Identity;
            SPUpdateDetail.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
            SPUpdateDetail.Parameters.Add("@IdProducto", System.Data.DbType.Int32).Value = docDetail.IdProducto;
            SPUpdateDetail.Parameters.Add("@IdUnidadMedida", System.Data.DbType.Int32).Value = docDetail.IdUnidadMedida;
            SPUpdateDetail.Parameters.Add("@Cantidad", System.Data.DbType.Decimal).Value = docDetail.Cantidad;
            SPUpdateDetail.Parameters.Add("@Saldo", System.Data.DbType.Decimal).Value = docDetail.Saldo;
            SPUpdateDetail.Parameters.Add("@PrecioUnitario", System.Data.DbType.Decimal).Value = docDetail.PrecioUnitario;
            // Five discount percentage and amount pairs are taken from docDetail.Descuentos, so
            // Descuentos must not be null.
            SPUpdateDetail.Parameters.Add("@PorcDescuento1", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento1;
            SPUpdateDetail.Parameters.Add("@PorcDescuento2", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento2;
            SPUpdateDetail.Parameters.Add("@PorcDescuento3", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento3;
            SPUpdateDetail.Parameters.Add("@PorcDescuento4", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento4;
            SPUpdateDetail.Parameters.Add("@PorcDescuento5", System.Data.DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento5;
            SPUpdateDetail.Parameters.Add("@MontoDesc1", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento1;
            SPUpdateDetail.Parameters.Add("@MontoDesc2", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento2;
            SPUpdateDetail.Parameters.Add("@MontoDesc3", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento3;
            SPUpdateDetail.Parameters.Add("@MontoDesc4", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento4;
            SPUpdateDetail.Parameters.Add("@MontoDesc5", System.Data.DbType.Decimal).Value = docDetail.Descuentos.Descuento5;
            SPUpdateDetail.Parameters.Add("@IdLote", System.Data.DbType.Int32).Value = docDetail.IdLote;
            SPUpdateDetail.Parameters.Add("@NumSerie", System.Data.DbType.String).Value = docDetail.NumSerie;
            SPUpdateDetail.Parameters.Add("@FechaCaducidad", System.Data.DbType.DateTime).Value = docDetail.FechaCaducidad;
            SPUpdateDetail.Execute();
            
            // The cast needs the procedure to leave an integer in the output parameter.
            int valeDetalleId = (int)SPUpdateDetail.Parameters["@ID"].Value;
            SaveImpuestosDetail(document, valeDetalleId, docDetail.Impuestos);
        }

        /// <summary>
        /// After the base maps the line rows, each line with IdProducto greater than 0 gets its
        /// product from the cache; other lines keep Producto unset. procTraspaso reads
        /// Producto.Articulo from every line.
        /// </summary>
        protected override void MapDetails(ValeInfo document, DataTable details)
        {
            base.MapDetails(document, details);
            foreach (ValeDetail docDetail in document.Details)
            {
                if (docDetail.IdProducto > 0)
                {
                    ProductosService productoService = new ProductosService(this.SessionID, this.Connection, this.Transaction);
                    docDetail.Producto = productoService.GetDetailFromCache(docDetail.IdProducto);
                }
            }
        }

        /// <summary>
        /// Each tag is tested independently. APARTAR reserves stock through the physical-load
        /// service, CARGAR applies the load, and ACEPTAR creates and applies the inventory
        /// transfer. Any other tag, including RECHAZAR, causes no side effect here.
        /// </summary>
        protected override void ApplyActivity(ValeInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "APARTAR")
            {
                CargaFisicaService service = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                service.ApartarVale(document);
            }

            if (activity.Tag == "CARGAR")
            {
                CargaFisicaService service = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                service.AplicarCargaVale(document);
            }

            if(activity.Tag == "ACEPTAR")
            {
                procTraspaso(document);
            }

            if(activity.Tag == "RECHAZAR")
            {
                
            }
        }

        /// <summary>
        /// Reverses ApplyActivity. ACEPTAR cancels the transfer found by the vale's id, and both
        /// CARGAR and APARTAR call CancelarAplicarCargaVale.
        /// </summary>
        protected override void CancelActivity(ValeInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "ACEPTAR")
            {
                // The transfer id is not stored on the vale, so it is looked up in the database by
                // the vale's identity.
                string traspaso = getTraspasoVale(document.Identity);
                TraspasoService tService = new TraspasoService(this.SessionID, this.Connection, this.Transaction);
                tService.CancelarAfectacion(traspaso);
            }

            if (activity.Tag == "CARGAR")
            {
                CargaFisicaService service = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                service.CancelarAplicarCargaVale(document);
            }

            if (activity.Tag == "APARTAR")
            {
                CargaFisicaService service = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                service.CancelarAplicarCargaVale(document);
            }
        }

        #region Métodos para los impuestos

        /// <summary>
        /// Guarda los impuestos de la partida del Vale
        /// </summary>
        /// <param name="document">Información del Vale</param>
        /// <param name="idValeDetail">Id de la partida del Vale</param>
        /// <param name="impuestos">Lista de impuestos a guardar</param>
        private void SaveImpuestosDetail(ValeInfo document, int idValeDetail, List<ImpuestoDetailInfo> impuestos)
        {
            // Each tax in the list is written by one call to ValesImpuestosDetUPD, so an empty
            // list writes nothing. The first exception stops the remaining taxes and is rethrown
            // with the vale id.
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure SPUpdate = new StoredProcedure("Distribution", "ValesImpuestosDetUPD", this.Connection, this.Transaction);
                    // @ID is sent as 0 for every tax row, and its output value is never read.
                    SPUpdate.Parameters.Add("@ID", System.Data.DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    SPUpdate.Parameters.Add("@IdValeDet", System.Data.DbType.Int32).Value = idValeDetail;
                    SPUpdate.Parameters.Add("@IdVale", System.Data.DbType.String).Value = document.Identity;
                    SPUpdate.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
                    // Each tax must have Impuesto loaded; LoadImpuestosDetail fills it when
                    // reading.
                    SPUpdate.Parameters.Add("@IdImpuesto", System.Data.DbType.Int32).Value = i.Impuesto.Identity;
                    SPUpdate.Parameters.Add("@Base", System.Data.DbType.Decimal).Value = i.Base;
                    SPUpdate.Parameters.Add("@TipoFactor", System.Data.DbType.String).Value = i.TipoFactor;
                    SPUpdate.Parameters.Add("@TasaOCuota", System.Data.DbType.String).Value = i.TasaOCuota;
                    SPUpdate.Parameters.Add("@Importe", System.Data.DbType.Decimal).Value = i.Importe;
                    SPUpdate.Parameters.Add("@TipoAplicacion", System.Data.DbType.String).Value = i.TipoAplicacion;
                    SPUpdate.Execute();
                });
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al guardar los impuestos de la partida del vale. " + document.Identity, exc);
            }
        }

        /// <summary>
        /// Guarda el resumen de impuestos del documento
        /// </summary>
        /// <param name="document">Infomación del Vale</param>
        /// <param name="impuestos">Lista de impuestos del Vale</param>
        private void SaveImpuestos(ValeInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            // Writes the document-level tax summary with one call to ValesImpuestosUPD per entry,
            // keyed by vale identity and FechaSys. An empty list writes nothing, and the first
            // failure stops the loop and is wrapped with the vale id.
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure SPUpdate = new StoredProcedure("Distribution", "ValesImpuestosUPD", this.Connection, this.Transaction);
                    SPUpdate.Parameters.Add("@ID", System.Data.DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    SPUpdate.Parameters.Add("@IdVale", System.Data.DbType.String).Value = document.Identity;
                    SPUpdate.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
                    SPUpdate.Parameters.Add("@IdImpuesto", System.Data.DbType.Int32).Value = i.Impuesto.Identity;
                    SPUpdate.Parameters.Add("@Importe", System.Data.DbType.Decimal).Value = i.Importe;
                    SPUpdate.Parameters.Add("@TipoAplicacion", System.Data.DbType.String).Value = i.TipoAplicacion;
                    SPUpdate.Execute();
                });
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos del Vale: " + document.Identity, exc);
            }
        }

        /// <summary>
        /// Obtiene los impuestos detallados de las partidas del Vale
        /// </summary>
        /// <param name="vale">Información del Vale</param>
        private void LoadImpuestosDetail(ValeInfo vale)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("Distribution", "fxValeImpuestosDetail", this.Connection, this.Transaction);
                function.Parameters.Add("@IdVale", System.Data.DbType.String).Value = vale.Identity;
                // Both the identity and FechaSys of the vale select the tax rows, which matches
                // the keys the save methods write.
                function.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = vale.FechaSys;
                System.Data.DataTable impuestoRows = function.GetTable();
                List<ImpuestoDetailInfo> Impuestos = impuestoRows.ToList<ImpuestoDetailInfo>();

                Impuestos.ForEach(i =>
                {
                    ImpuestoService impuestoService = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
                    i.Impuesto = impuestoService.GetDetailFromCache(i.IdImpuesto);
                });

                vale.Details.ForEach(delegate(ValeDetail detail)
                {
                    detail.Impuestos = Impuestos.FindAll(i=>i.IdDetail == detail.ID);
                });
            }
            catch (Exception exc)
            {
                throw new BusinessException("Error al cargar el detalle de impuestos del Vale: " + vale.Identity, exc);
            }
        }
        #endregion
    }
}

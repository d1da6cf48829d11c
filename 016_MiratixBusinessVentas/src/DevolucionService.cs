/*
 * Handles sales return documents. It loads, saves and deserializes a return's header, its typed
 * article and service lines, and its tax rows through procedures and functions in the Sales
 * schema, and it reacts to workflow activities. An INVENTORY activity may create and apply an
 * inventory entry from the returned articles, then adjusts the returned quantities on the
 * originating sale. A CFD activity creates, activates and stamps a nota linked to the sale's
 * receivable. Cancelling an activity undoes the matching work: it cancels the entry and sends the
 * negated quantities, or cancels the nota's receipt. Every helper service and procedure receives
 * this service's Connection and Transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;

using Newtonsoft.Json;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Miratix.Business.Credito;
using NotaInfo = Miratix.Business.Credito.NotaInfo;
using NotaService = Miratix.Business.Credito.NotaService;
using NotaRelaciones = Miratix.Business.Credito.NotaRelaciones;
using ConceptoInfo = Miratix.Business.Inventario.ConceptoInfo;
using ConceptoService = Miratix.Business.Inventario.ConceptoService;
using Activity = Miratix.Kernel.Business.Activity;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Specializes the generic document service for returns. The constructor gives the base the
    /// header table, detail table and key column, and this class adds the return-specific columns,
    /// the typed detail lines and the tax rows.
    /// </summary>
    public class DevolucionService : DocumentService<DevolucionInfo, DevolucionDetail>
    {
        /// <summary>
        /// Builds a return from client JSON in two passes. ToObject fills the header, and then
        /// Details is rebuilt with typed lines, because a plain list conversion cannot tell article
        /// lines from service lines.
        /// </summary>
        public DevolucionInfo Deserialize(Newtonsoft.Json.Linq.JObject devolucionJson)
        {
            // Deserializa cabecera
            DevolucionInfo d = devolucionJson.ToObject<DevolucionInfo>();

            // The header conversion above sits outside this try, so its errors propagate
            // unwrapped; only the detail pass is wrapped in BusinessException.
            try
            {
                // Deserializa detalles
                d.Details.Clear();
                // Keys here are camelCase ("details", "idArticulo") and the JObject indexer is
                // case-sensitive. A payload with other casing therefore yields no lines. A missing
                // details key gives null, the foreach throws, and the catch wraps the error.
                Newtonsoft.Json.Linq.JArray details = (Newtonsoft.Json.Linq.JArray)devolucionJson["details"];

                foreach (Newtonsoft.Json.Linq.JObject detail in details)
                {
                    // An article id above zero wins even when idServicio is also set. A line with
                    // neither id above zero, for example both 0, is dropped without an error.
                    if ((detail["idArticulo"] != null) && ((int)detail["idArticulo"] > 0))
                    {
                        DevolucionArticuloDetail art = detail.ToObject<DevolucionArticuloDetail>();
                        d.Details.Add(art);
                    }
                    else if ((detail["idServicio"] != null) && ((int)detail["idServicio"] > 0))
                    {
                        DevolucionServicioDetail ser = detail.ToObject<DevolucionServicioDetail>();
                        d.Details.Add(ser);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the detail pass, such as a non-numeric id that cannot be cast to
                // int, is rethrown as BusinessException with the original as the inner exception.
                throw new BusinessException("Error al deserializar el documento de devolucion.", e);
            }

            return d;
        }

        /// <summary>
        /// Creates the nota for a return whose sale was invoiced, generates its receipt, links it
        /// to the return, and activates the return if it is still a draft. All of this runs on this
        /// service's Connection and Transaction.
        /// </summary>
        public DevolucionInfo GenerarComprobanteEgreso(DevolucionInfo devolucion, VentaInfo venta)
        {
            DevolucionInfo result = null;
            try
            {
                //Generar nota de cargo
                NotaInfo cr = new NotaInfo();
                // Requires devolucion.Cliente and Cliente.Deudor to be loaded, as GetDetail does
                // when IdCliente is above zero. Otherwise the NullReferenceException is wrapped by
                // the catch below.
                cr.FechaAfectacion = devolucion.FechaAfectacion;
                cr.IdDeudor = devolucion.Cliente.IdDeudor;
                cr.IdNotaTipo = devolucion.Cliente.Deudor.IdNotaTipo;
                cr.IdGrupoDeudor = 0;
                cr.NotaBase.Origen = "D"; //Requerido
                cr.NotaBase.IdFormaPago = 99; //Requerido
                cr.IdSucursal = devolucion.IdSucursal; //Requerido
                cr.NotaBase.IdDivisa = venta.IdDivisa;
                Contabilidad.NotaDetail cont = new Contabilidad.NotaDetail();
                cont.Concepto = "Devolucion";
                // The single accounting line and the relation below both carry SubTotal. With
                // SubTotal 1000 and a receivable balance of 5000, the nota holds 1000 against that
                // receivable with SaldoInicial 5000.
                cont.Importe = devolucion.SubTotal;
                cr.NotaBase.Details.Add(cont);
                cr.NotaBase.IdUsoCFDI = 2;
                NotaRelaciones r = new NotaRelaciones();
                r.IdCobranzaTit = "";
                // venta must come with CuentaPorCobrar loaded, as it does when ApplyActivity
                // fetches it through VentaService.GetDetail.
                r.IdCuentaPorCobrar = venta.IdCuentaPorCobrar;
                r.Importe = devolucion.SubTotal;
                r.SaldoInicial = venta.CuentaPorCobrar.Saldo;
                cr.Relaciones.Add(r);
                NotaInfo notacargo = new NotaInfo();

                NotaService svc = new NotaService(SessionID, Connection, Transaction);
                // The order matters. Update saves the nota and returns it with its Identity, and
                // Activate uses that identity. GetDetail then reloads it, so GenerarComprobante
                // works from the stored, active nota rather than the in-memory draft.
                notacargo = svc.Update(cr);
                svc.Activate(notacargo.Identity);
                notacargo = svc.GetDetail(notacargo.Identity);
                svc.GenerarComprobante(notacargo); // Genera egreso


                // Relaciona nota de cargo a devolucion
                StoredProcedure sp = new StoredProcedure("Sales", "DevolucionNotaCargo", Connection, Transaction);
                // This link can only be written after Update, because the nota's Identity is known
                // only once the save returns.
                sp.Parameters.Add("@IdDevolucion", DbType.String).Value = devolucion.Identity;
                sp.Parameters.Add("@IdNotaCargo", DbType.String).Value = notacargo.Identity;
                sp.Execute();

                // Activar devolucion
                if (devolucion.Status == DocumentStatus.BORRADOR)
                    this.Activate(devolucion.Identity);
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al generar comprobante de egreso. Devolucion: " + devolucion.ToString(), e);
            }

            return result;
        }

        /// <summary>
        /// Sends each line's quantity to the sale. With cancel set, the same quantities go out
        /// negated, so an apply followed by a cancel sends opposite values for every line.
        /// </summary>
        private void AfectarSaldoVenta(DevolucionInfo devolucion, bool cancel = false)
        {
            foreach (DevolucionDetail d in devolucion.Details)
            {
                // Both the article and service ids are passed; the line type shows in which of the
                // two is non-zero. If one call fails, the loop stops and the lines before it have
                // already been sent.
                AfectarSaldoVenta(devolucion.IdVenta, d.IdArticulo, d.IdServicio, d.Cantidad, cancel);
            }
        }

        private void AfectarSaldoVenta(string idVenta, int idArticulo, int idServicio, decimal cantidadDevuelta, bool cancel)
        {
            try
            {
                if (cancel)
                {
                    // Example: a line returning 3 units sends 3 on apply and -3 on cancel.
                    cantidadDevuelta *= -1;
                }
                StoredProcedure sp = new StoredProcedure("Sales", "VentasDetCantidadDevolucionUPD", Connection, Transaction);
                sp.Parameters.Add("@IdVenta", DbType.String).Value = idVenta;
                sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = idArticulo;
                sp.Parameters.Add("@IdServicio", DbType.Int32).Value = idServicio;
                sp.Parameters.Add("@CantidadDevuelta", DbType.Decimal).Value = cantidadDevuelta;
                sp.Execute();
            }
            catch (Exception e)
            {
                // Wraps any procedure failure for this one line; the calling loop does not
                // continue past it.
                throw new BusinessException("Error al afectar el saldo de la venta.", e);
            }
        }

        // ********************** INVENTORY
        public DevolucionInfo GenerarEntrada(DevolucionInfo devolucion, int idConcepto, string referencia, DateTime fechaReferencia)
        {
            // Generar entrada
            DevolucionInfo result = null;
            try
            {
                // Builds an inventory entry in the return's warehouse with the given concept,
                // reference and reference date. It saves and applies the entry, links it to the
                // return, and activates the return if it is still a draft.
                EntradaInfo e = new EntradaInfo();
                e.IdAlmacen = devolucion.IdAlmacen;
                e.FechaAfectacion = devolucion.FechaAfectacion;
                e.Referencia = referencia;
                e.FechaReferencia = fechaReferencia;
                e.IdConcepto = idConcepto;

                // Agrupar detalles del documento por articulo, medida
                var groups = from d in devolucion.Details.FindAll(d => d is DevolucionArticuloDetail).Cast<DevolucionArticuloDetail>()
                             group d by new { d.IdArticulo, d.Articulo.IdArticuloStock, d.IdUnidadMedida, d.IdLote, d.NumeroSerie, d.FechaCaducidad } into g
                             select new
                             {
                                 // Lines with the same article, stock article, unit, lot, serial
                                 // number and expiry collapse into one group. Only
                                 // DevolucionArticuloDetail lines take part, so service lines
                                 // never reach inventory. Example: two lines of the same article
                                 // and lot with quantities 2 and 3 give one group with Cantidad 5.
                                 // The grouping reads d.Articulo, so Articulo must be loaded, as
                                 // MapDetails does.
                                 g.Key.IdArticulo,
                                 g.Key.IdArticuloStock,
                                 g.Key.IdUnidadMedida,
                                 g.Key.IdLote,
                                 g.Key.NumeroSerie,
                                 g.Key.FechaCaducidad,
                                 Detalles = g.ToList(),
                                 Cantidad = (from i in g
                                             select i.Cantidad).Sum()
                             };

                // Genera detalles de la entrada
                foreach (var group in groups)
                {
                    // Each group becomes one entry line with the summed quantity. The line carries
                    // IdArticuloStock, not IdArticulo.
                    EntradaDetail d = new EntradaDetail();
                    d.SetAdded();
                    d.IdArticuloStock = group.IdArticuloStock;
                    d.Cantidad = group.Cantidad;
                    d.IdUnidadMedida = group.IdUnidadMedida;
                    d.IdLote = group.IdLote;
                    d.NumeroSerie = group.NumeroSerie;
                    d.FechaCaducidad = group.FechaCaducidad;

                    e.Details.Add(d);
                }

                // Solo si obtuve detalles genero la entrada
                if (e.Details.Count > 0)
                {
                    // A return with no article lines, such as one made only of services, saves no
                    // entry, writes no link and activates nothing, but it is still reloaded below.
                    EntradaService svc = new EntradaService(SessionID, Connection, Transaction);
                    // Update returns the saved entry with its Identity. Aplicar and the link
                    // procedure both use that same identity.
                    e = svc.Update(e);
                    svc.Aplicar(e.Identity);

                    // Relacionar entrada con devolucion
                    StoredProcedure sp = new StoredProcedure("Sales", "DevolucionEntrada", Connection, Transaction);
                    sp.Parameters.Add("@IdDevolucion", DbType.String).Value = devolucion.Identity;
                    sp.Parameters.Add("@IdEntrada", DbType.String).Value = e.Identity;
                    sp.Execute();

                    // Activar devolucion
                    if (devolucion.Status == DocumentStatus.BORRADOR)
                        this.Activate(devolucion.Identity);
                }

                // Reloads the return so the caller sees the state after the link and any
                // activation. This runs even when no entry was created.
                result = GetDetail(devolucion.Identity);
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al generar la entrada del inventario. Devolucion: " + devolucion.ToString(), e);
            }

            return result;
        }

        // *************** CONSTRUCTORS
        public DevolucionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Sales", "Devoluciones", "DevolucionesDet", "SALES_DEVOLUCION", "IdDevolucion", sessionID)
        {
            // Every constructor funnels here. The connection and transaction are stored as given,
            // even null from the shorter overloads, and are passed to every helper service and
            // procedure. The base receives the schema, header table, detail table, document type
            // tag and key column.
            Connection = connection;
            Transaction = transaction;
        }

        public DevolucionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public DevolucionService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Uses Guid.Empty as the session and passes no connection.
        /// </summary>
        internal DevolucionService()
            : this(Guid.Empty)
        {
        }

        // *************** DOCUMENT

        public override DevolucionInfo Create()
        {
            return new DevolucionInfo();
        }

        public override DevolucionInfo GetDetail(string documentId)
        {
            // base.GetDetail loads the common header, and the return-specific columns are then
            // read from DocInfo. The direct casts to int, decimal and DateTime need the columns to
            // hold values, because DBNull cannot be unboxed to those types. ToString turns DBNull
            // into an empty string.
            DevolucionInfo d = base.GetDetail(documentId);
            d.IdVenta = DocInfo["IdVenta"].ToString();
            d.FechaVenta = (DateTime)DocInfo["FechaVenta"];
            d.IdReferencia = DocInfo["IdReferencia"].ToString();
            d.IdCliente = (int)DocInfo["IdCliente"];
            d.Observaciones = DocInfo["Observaciones"].ToString();
            d.OrdenCompra = DocInfo["OrdenCompra"].ToString();
            d.IdDivisa = (int)DocInfo["IdDivisa"];
            d.TipoCambio = (decimal)DocInfo["TipoCambio"];
            d.Flete = (decimal)DocInfo["Flete"];
            d.IdAlmacen = (int)DocInfo["IdAlmacen"];
            d.IdEntrada = DocInfo["IdEntrada"].ToString();
            d.FechaEntrada = (DateTime)DocInfo["FechaEntrada"];
            d.IdNotaCargo = DocInfo["IdNotaCargo"].ToString();
            d.FechaNotaCargo = (DateTime)DocInfo["FechaNotaCargo"];
            d.IdUnidadNegocio = (int)DocInfo["IdUnidadNegocio"];

            // Related records come from each service's cache and only for ids above zero. An id of
            // 0 leaves Almacen, UnidadNegocio, Divisa or Cliente unset.
            if (d.IdAlmacen > 0)
            {
                AlmacenService svi = new AlmacenService(SessionID, Connection, Transaction);
                d.Almacen = svi.GetDetailFromCache(d.IdAlmacen);
            }

            if (d.IdUnidadNegocio > 0)
            {
                UnidadNegocioService svc = new UnidadNegocioService(SessionID, Connection, Transaction);
                d.UnidadNegocio = svc.GetDetailFromCache(d.IdUnidadNegocio);
            }

            if (d.IdDivisa > 0)
            {
                DivisaService dSVC = new DivisaService(SessionID, Connection, Transaction);
                d.Divisa = dSVC.GetDetailFromCache(d.IdDivisa);
            }

            if (d.IdCliente > 0)
            {
                ClienteService cSVC = new ClienteService(SessionID, Connection, Transaction);
                // GenerarComprobanteEgreso reads IdDeudor and Deudor from the Cliente loaded here.
                d.Cliente = cSVC.GetDetailFromCache(d.IdCliente);
            }

            // Must run once Details holds the lines, because it attaches taxes to each line by
            // matching its ID.
            LoadImpuestosDetail(d);

            return d;
        }

        /// <summary>
        /// Lets the base map the rows first, then replaces Details with typed article and service
        /// lines built from the same detail rows.
        /// </summary>
        protected override void MapDetails(DevolucionInfo document, DataTable details)
        {
            base.MapDetails(document, details);

            document.Details.Clear();
            // Json.NET serializes a DataTable as an array of objects keyed by column name. This
            // lets the rows use the same ToObject conversion as client JSON, except that the keys
            // here are the PascalCase column names (IdArticulo).
            string json = JsonConvert.SerializeObject(details);
            Newtonsoft.Json.Linq.JArray ja = Newtonsoft.Json.Linq.JArray.Parse(json);

            foreach (Newtonsoft.Json.Linq.JObject detail in ja)
            {
                // Los descuentos se guardan en columnas de la partida (DevolucionesDetUPD): se arman como DescuentosInfo
                detail["Descuentos"] = new Newtonsoft.Json.Linq.JObject { ["PorcentajeDescuento1"] = detail["PorcDescuento1"], ["PorcentajeDescuento2"] = detail["PorcDescuento2"],
                    ["PorcentajeDescuento3"] = detail["PorcDescuento3"], ["PorcentajeDescuento4"] = detail["PorcDescuento4"], ["PorcentajeDescuento5"] = detail["PorcDescuento5"],
                    ["Descuento1"] = detail["MontoDesc1"], ["Descuento2"] = detail["MontoDesc2"], ["Descuento3"] = detail["MontoDesc3"], ["Descuento4"] = detail["MontoDesc4"],
                    ["Descuento5"] = detail["MontoDesc5"] };
                // The same precedence applies as in Deserialize: an article id wins, and rows with
                // neither id above zero are dropped. UpdateArticulo and UpdateServicio write 0 to
                // the unused id, which keeps this test unambiguous on reload.
                if ((detail["IdArticulo"] != null) && ((int)detail["IdArticulo"] > 0))
                {
                    // Mapea articulo
                    DevolucionArticuloDetail art = detail.ToObject<DevolucionArticuloDetail>();
                    ArticuloService svcart = new ArticuloService(SessionID, Connection, Transaction);
                    // GenerarEntrada reads IdArticuloStock from the Articulo loaded here, and
                    // UnidadMedida comes from the same cache-based lookup.
                    art.Articulo = svcart.GetDetailFromCache(art.IdArticulo);
                    UnidadMedidaService svcum = new UnidadMedidaService(SessionID, Connection, Transaction);
                    art.UnidadMedida = svcum.GetDetailFromCache(art.IdUnidadMedida);

                    document.Details.Add(art);
                }
                else if ((detail["IdServicio"] != null) && ((int)detail["IdServicio"] > 0))
                {
                    // Mapea servicio
                    DevolucionServicioDetail ser = detail.ToObject<DevolucionServicioDetail>();
                    ServicioService svcser = new ServicioService(SessionID, Connection, Transaction);
                    ser.Servicio = svcser.GetDetailFromCache(ser.IdServicio);

                    document.Details.Add(ser);
                }
            }
        }

        public override DevolucionInfo Update(DevolucionInfo devolucion)
        {
            // The return-specific header values are added to the base's SPUpdate before
            // base.Update runs the save.
            SPUpdate.Parameters.Add("@IdVenta", DbType.String).Value = devolucion.IdVenta;
            SPUpdate.Parameters.Add("@FechaVenta", DbType.DateTime).Value = devolucion.FechaVenta;
            SPUpdate.Parameters.Add("@IdReferencia", DbType.String).Value = devolucion.IdReferencia;
            SPUpdate.Parameters.Add("@IdCliente", DbType.Int32).Value = devolucion.IdCliente;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = devolucion.Observaciones;
            SPUpdate.Parameters.Add("@OrdenCompra", DbType.String).Value = devolucion.OrdenCompra;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = devolucion.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = devolucion.TipoCambio;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = devolucion.SubTotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = devolucion.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = devolucion.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Descuentos", DbType.Decimal).Value = devolucion.Descuentos;
            SPUpdate.Parameters.Add("@Flete", DbType.Decimal).Value = devolucion.Flete;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = devolucion.Total;
            SPUpdate.Parameters.Add("@IdAlmacen", DbType.Int32).Value = devolucion.IdAlmacen;
            SPUpdate.Parameters.Add("@IdEntrada", DbType.String).Value = devolucion.IdEntrada;
            SPUpdate.Parameters.Add("@FechaEntrada", DbType.DateTime).Value = devolucion.FechaEntrada;
            SPUpdate.Parameters.Add("@IdNotaCargo", DbType.String).Value = devolucion.IdNotaCargo;
            SPUpdate.Parameters.Add("@FechaNotaCargo", DbType.DateTime).Value = devolucion.FechaNotaCargo;
            SPUpdate.Parameters.Add("@IdUnidadNegocio", DbType.String).Value = devolucion.IdUnidadNegocio;

            // The summary taxes are saved after base.Update and keyed on result, so they reference
            // the identity and FechaSys of the saved document rather than the incoming object.
            DevolucionInfo result = base.Update(devolucion);

            SaveImpuestos(result, devolucion.Impuestos);

            return result;
        }

        // *************** DETAIL

        public override DevolucionDetail CreateDetail()
        {
            return new DevolucionDetail();
        }

        /// <summary>
        /// Checks one line against the sold quantity and then writes it through the article or
        /// service path.
        /// </summary>
        protected override void UpdateDetail(DevolucionInfo document, DevolucionDetail docDetail)
        {
            // Valida que la cantidad a devolver no sea mayor a la vendida
            if (docDetail.Cantidad > docDetail.CantidadRef)
            {
                // The quantity may equal the reference quantity but not exceed it. With
                // CantidadRef 5, Cantidad 5 passes and 6 throws, naming the line's Codigo and
                // Descripcion.
                throw new BusinessException("La cantidad devuelta no debe ser mayor a la vendida.  Artículo: " + docDetail.Codigo + " " + docDetail.Descripcion);
            }

            // A line that is neither subtype, such as one made by CreateDetail, passes the check
            // and is not written.
            if (docDetail is DevolucionArticuloDetail)
            {
                UpdateArticulo(document, (DevolucionArticuloDetail)docDetail);
            }
            else if (docDetail is DevolucionServicioDetail)
            {
                UpdateServicio(document, (DevolucionServicioDetail)docDetail);
            }
        }

        private void UpdateArticulo(DevolucionInfo devolucion, DevolucionArticuloDetail detail)
        {
            // Article and service lines share DevolucionesDetUPD, and the id that does not apply
            // is sent as 0.
            StoredProcedure sp = new StoredProcedure("Sales", "DevolucionesDetUPD", Connection, Transaction);
            // @ID goes both ways. The line's current ID goes in, and the value the procedure
            // leaves in @ID is read back after Execute and becomes the key for the line's tax
            // rows.
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
            sp.Parameters.Add("@IdDevolucion", DbType.String).Value = devolucion.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = devolucion.FechaSys;
            sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = detail.IdArticulo;
            sp.Parameters.Add("@IdServicio", DbType.Int32).Value = 0;
            sp.Parameters.Add("@Codigo", DbType.String).Value = detail.Codigo;
            sp.Parameters.Add("@Descripcion", DbType.String).Value = detail.Descripcion;
            sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = detail.Cantidad;
            sp.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = detail.IdUnidadMedida;
            sp.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = detail.PrecioUnitario;
            sp.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento1;
            sp.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento2;
            sp.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento3;
            sp.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento4;
            sp.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento5;
            sp.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = detail.Descuentos.Descuento1;
            sp.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = detail.Descuentos.Descuento2;
            sp.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = detail.Descuentos.Descuento3;
            sp.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = detail.Descuentos.Descuento4;
            sp.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = detail.Descuentos.Descuento5;
            sp.Parameters.Add("@Flete", DbType.Decimal).Value = detail.Flete;
            sp.Parameters.Add("@IdLote", DbType.Int32).Value = detail.IdLote;
            sp.Parameters.Add("@NumSerie", DbType.String).Value = detail.NumSerie;
            sp.Parameters.Add("@FechaCaducidad", DbType.DateTimeOffset).Value = detail.FechaCaducidad;

            sp.Execute();

            int idDevolucionDet = (int)sp.Parameters["@ID"].Value;

            // Taxes are written only after the line itself, because they need the row id read back
            // from @ID.
            SaveImpuestosDetail(devolucion, idDevolucionDet, detail.Impuestos);
        }

        private void UpdateServicio(DevolucionInfo devolucion, DevolucionServicioDetail detail)
        {
            // A service line sends 0 for article, unit, freight and lot and an empty serial
            // number. Its taxes are keyed the same way as an article's.
            StoredProcedure sp = new StoredProcedure("Sales", "DevolucionesDetUPD", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = detail.ID;
            sp.Parameters.Add("@IdDevolucion", DbType.String).Value = devolucion.Identity;
            sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = devolucion.FechaSys;
            sp.Parameters.Add("@IdArticulo", DbType.Int32).Value = 0;
            sp.Parameters.Add("@IdServicio", DbType.Int32).Value = detail.IdServicio;
            sp.Parameters.Add("@Codigo", DbType.String).Value = detail.Codigo;
            sp.Parameters.Add("@Descripcion", DbType.String).Value = detail.Descripcion;
            sp.Parameters.Add("@Cantidad", DbType.Decimal).Value = detail.Cantidad;
            sp.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value = 0;
            sp.Parameters.Add("@PrecioUnitario", DbType.Decimal).Value = detail.PrecioUnitario;
            sp.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento1;
            sp.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento2;
            sp.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento3;
            sp.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento4;
            sp.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = detail.Descuentos.PorcentajeDescuento5;
            sp.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = detail.Descuentos.Descuento1;
            sp.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = detail.Descuentos.Descuento2;
            sp.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = detail.Descuentos.Descuento3;
            sp.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = detail.Descuentos.Descuento4;
            sp.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = detail.Descuentos.Descuento5;
            sp.Parameters.Add("@Flete", DbType.Decimal).Value = 0;
            sp.Parameters.Add("@IdLote", DbType.Int32).Value = 0;
            sp.Parameters.Add("@NumSerie", DbType.String).Value = "";

            sp.Execute();

            int idDevolucionDet = (int)sp.Parameters["@ID"].Value;

            SaveImpuestosDetail(devolucion, idDevolucionDet, detail.Impuestos);
        }

        // ************ ACTIVITY
        protected override void ApplyActivity(DevolucionInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, Object> arguments)
        {
            // The activity tag picks the work: INVENTORY handles stock and sale quantities, CFD
            // handles the nota, and any other tag does nothing here.
            if (activity.Tag == "INVENTORY")
            {
                // Generar entrada
                VentaInfo v = new VentaInfo();
                VentaService vsv = new VentaService(SessionID, Connection, Transaction);
                // The sale is fetched fresh to learn whether it produced a salida and, for CFD,
                // whether its receivable has an invoice.
                v = vsv.GetDetail(document.IdVenta);

                // An entry is created only when the sale has an IdSalida that is neither null nor
                // blank.
                if (v.IdSalida != null)
                {
                    if (v.IdSalida.Trim() != string.Empty)
                    {
                        ConceptoService cs = new ConceptoService(SessionID, Connection, Transaction);
                        // If the sale has a salida but no concept carries the
                        // SALES_ENTRADA_DEVOLUCION tag, the activity fails with the
                        // BusinessException below.
                        ConceptoInfo ce = cs.GetDetailByTag("SALES_ENTRADA_DEVOLUCION");

                        if (ce != null)
                        {
                            // The return's own identity and FechaSys serve as the entry's
                            // reference and reference date.
                            GenerarEntrada(document, ce.Identity, document.Identity, document.FechaSys);
                        }
                        else
                        {
                            throw new BusinessException("No se configuró el concepto de inventario para entradas por devolución.");
                        }
                    }
                }

                // Runs whether or not an entry was created, so the sale's quantities are adjusted
                // on every INVENTORY activity.
                AfectarSaldoVenta(document);
            }
            else if (activity.Tag == "CFD")
            {
                // Generar nota de cargo
                VentaInfo v = new VentaInfo();
                VentaService vsv = new VentaService(SessionID, Connection, Transaction);
                v = vsv.GetDetail(document.IdVenta);

                // A nota is created only when the sale's receivable has an IdFactura that is
                // neither null nor blank. v.CuentaPorCobrar itself must not be null.
                if (v.CuentaPorCobrar.IdFactura != null)
                {
                    if (v.CuentaPorCobrar.IdFactura.Trim() != string.Empty)
                    {
                        GenerarComprobanteEgreso(document, v);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes ApplyActivity for the same tag; other tags do nothing.
        /// </summary>
        protected override void CancelActivity(DevolucionInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "INVENTORY")
            {
                // Cancelar entrada
                if (document.IdEntrada != null)
                {
                    // When IdEntrada is blank, no entry is cancelled, but the quantities are still
                    // reversed below.
                    if (document.IdEntrada.Trim() != string.Empty)
                    {
                        EntradaInfo e = new EntradaInfo();
                        EntradaService esv = new EntradaService(SessionID, Connection, Transaction);
                        esv.Cancelar(document.IdEntrada);
                    }
                }

                // Passing true negates every line's quantity, so the sale receives the opposite of
                // what ApplyActivity sent.
                AfectarSaldoVenta(document, true);
            }
            else if (activity.Tag == "CFD")
            {
                // Cancelar nota de cargo
                if (document.IdNotaCargo != null)
                {
                    // When IdNotaCargo is null or blank, nothing is cancelled.
                    if (document.IdNotaCargo.Trim() != string.Empty)
                    {
                        NotaInfo n = new NotaInfo();
                        NotaService nsv = new NotaService(SessionID, Connection, Transaction);
                        // The nota is reloaded by id, so CancelarComprobante receives its stored
                        // state rather than a bare identity.
                        n = nsv.GetDetail(document.IdNotaCargo);
                        nsv.CancelarComprobante(n);
                    }
                }
            }
        }

        // Impuestos

        private void SaveImpuestosDetail(DevolucionInfo document, int idDevolucionDetail, List<ImpuestoDetailInfo> impuestos)
        {
            // Writes one DevolucionesImpuestosDetUPD call per tax of a line. An empty list writes
            // nothing. A null list throws inside the try and is wrapped.
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure sp = new StoredProcedure("Sales", "DevolucionesImpuestosDetUPD", Connection, Transaction);
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdDevolucionDet", DbType.Int32).Value = idDevolucionDetail;
                    sp.Parameters.Add("@IdDevolucion", DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    // The tax id comes from i.Impuesto.Identity, so every entry needs Impuesto
                    // set; LoadImpuestosDetail fills it from cache on load.
                    sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                    sp.Parameters.Add("@TipoFactor", DbType.String).Value = i.TipoFactor;
                    sp.Parameters.Add("@TasaOCuota", DbType.String).Value = i.TasaOCuota;
                    sp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;

                    sp.Execute();
                });
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al guardar los impuestos de la partida de devolucion. " + document.Identity, e);
            }
        }

        private void LoadImpuestosDetail(DevolucionInfo devolucion)
        {
            try
            {
                // Reads every line tax of the return in one call by identity and FechaSys, then
                // spreads the rows over the lines.
                FunctionSQL f = new FunctionSQL("Sales", "fxDevolucionImpuestosDetail", Connection, Transaction);
                f.Parameters.Add("@IdDevolucion", DbType.String).Value = devolucion.Identity;
                f.Parameters.Add("@FechaSys", DbType.DateTime).Value = devolucion.FechaSys;
                DataTable t = f.GetTable();
                List<ImpuestoDetailInfo> Impuestos = DataTableUtils.ToList<ImpuestoDetailInfo>(t);

                Impuestos.ForEach(i =>
                {
                    ImpuestoService svc = new ImpuestoService(SessionID, Connection, Transaction);
                    // Each row gets its Impuesto object from the cache, so reloaded lines carry
                    // the Impuesto that SaveImpuestosDetail reads.
                    i.Impuesto = svc.GetDetailFromCache(i.IdImpuesto);
                });

                devolucion.Details.ForEach(detail =>
                {
                    detail.Impuestos = Impuestos.FindAll(i => i.IdDetail == detail.ID);
                });
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al cargar el detalle de impuestos de la devolucion: " + devolucion.Identity, e);
            }
        }

        /// <summary>
        /// Writes the document-level tax summary, one DevolucionesImpuestosUPD call per entry,
        /// keyed by the return's identity and FechaSys. Empty and null lists behave as in
        /// SaveImpuestosDetail.
        /// </summary>
        private void SaveImpuestos(DevolucionInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure sp = new StoredProcedure("Sales", "DevolucionesImpuestosUPD", Connection, Transaction);
                    sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    sp.Parameters.Add("@IdDevolucion", DbType.String).Value = document.Identity;
                    sp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    // As with the line taxes, each summary entry needs Impuesto set, since its
                    // Identity supplies the tax id.
                    sp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    sp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    sp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;

                    sp.Execute();
                });
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos de la devolucion: " + document.Identity, e);
            }
        }
    }
}

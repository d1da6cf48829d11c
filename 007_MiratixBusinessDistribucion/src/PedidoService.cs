/*
 * Stores and loads distribution orders through stored procedures and SQL functions in the
 * service's document schema, always on the connection and transaction set in the constructor.
 * GetDetail extends the inherited load with header columns, the client and each line's taxes, and
 * Update adds header parameters to the inherited SPUpdate and then saves the tax summary and the
 * delivery date. UpdateDetail writes each line and then that line's taxes. GenerarVenta turns a
 * stored order into an activated sale with its inventory exit and receivable, then links the sale
 * back to the order. ApplyActivity and CancelActivity check the route's count before handing load
 * work to CargaFisicaService.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Business.Ventas;
using Newtonsoft.Json.Linq;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Newtonsoft.Json;
using Miratix.Business.Inventario;
using ConceptoInfo = Miratix.Business.Inventario.ConceptoInfo;
using FormaPagoInfo = Miratix.Business.Credito.FormaPagoInfo;
using FormaPagoService = Miratix.Business.Credito.FormaPagoService;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Document service for orders whose helper services are all built with this instance's
	/// session, connection and transaction, so their reads and writes run inside the same
	/// transaction as the order itself.
	/// </summary>
	public class PedidoService : Miratix.Kernel.Business.DocumentService<PedidoInfo, PedidoDetail>
	{
        public void EncolarPedidosDispositivo(int IdRuta,
            DateTime Fecha,
            string JSONPedidos)
        {
            StoredProcedure spLog = new StoredProcedure("dbo", "JobQueueINS", Connection, Transaction);
            spLog.Parameters.Add("@IdJobQueue", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
            spLog.Parameters.Add("@IdJobOrigen", DbType.Int32).Value = 36;
            // The reference text is built from the route and the short date, for example
            // "IdRuta=5-Fecha =[...]". ToShortDateString follows the current culture, so the text
            // inside the brackets and the value sent to @FechaReferencia depend on the thread's
            // culture settings.
            spLog.Parameters.Add("@Referencia", DbType.String).Value = "IdRuta=" + IdRuta + "-Fecha =[" + Fecha.ToShortDateString() + "]";
            spLog.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = Fecha.ToShortDateString();
            spLog.Parameters.Add("@FechaProgramada", DbType.DateTimeOffset).Value = DateTime.Now;
            spLog.Parameters.Add("@Parametros", DbType.String).Value = JSONPedidos;
            spLog.Parameters.Add("@UserCreate", DbType.Int32).Value = Session.User.Identity;
            spLog.Execute();
        }

        /// <summary>
        /// Writes the header totals exactly as they are on the object, because nothing is
        /// recalculated here. It then rewrites every line through UpdateDetail, which also rewrites
        /// that line's taxes, and finally writes the order-level tax summary. The caller must set
        /// the totals before calling.
        /// </summary>
        public void ActualizarTotales(PedidoInfo Pedido)
        {
            StoredProcedure spLog = new StoredProcedure(DocumentSchema, "PedidosTotalesUPD", Connection, Transaction);
            spLog.Parameters.Add("@ID", DbType.String).Value = Pedido.Identity;
            spLog.Parameters.Add("@FechaSys", DbType.DateTime).Value = Pedido.FechaSys;
            spLog.Parameters.Add("@TotalDescuento", DbType.Decimal).Value = Pedido.TotalDescuento;
            spLog.Parameters.Add("@TotalCosto", DbType.Decimal).Value = Pedido.TotalCosto;
            spLog.Parameters.Add("@TotalCantidad", DbType.Decimal).Value = Pedido.TotalCantidad;
            spLog.Parameters.Add("@Subtotal", DbType.Decimal).Value = Pedido.Subtotal;
            spLog.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = Pedido.ImpuestosTrasladados;
            spLog.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = Pedido.ImpuestosRetenidos;
            spLog.Parameters.Add("@Total", DbType.Decimal).Value = Pedido.Total;
            spLog.Parameters.Add("@Flete", DbType.Decimal).Value = Pedido.Flete;
            spLog.Parameters.Add("@Comision", DbType.Decimal).Value = Pedido.Comision;
            spLog.Execute();
            // Each line is sent with its current ID. UpdateDetail then saves the line's taxes
            // under the ID that the procedure returns.
            foreach (PedidoDetail detail in Pedido.Details)
            {
                UpdateDetail(Pedido, detail);
            }

            SaveImpuestos(Pedido, Pedido.Impuestos);
        }

        /// <summary>
        /// Links a sale to an order. A BusinessException from the procedure is rethrown as it is,
        /// and any other exception is wrapped with a fixed message, so callers only ever see
        /// BusinessException.
        /// </summary>
        public void ActualizarVenta(string idPedido,string idVenta)
        {
            try
            {
                StoredProcedure spLog = new StoredProcedure(DocumentSchema, "PedidosVentaUPD", Connection, Transaction);
                spLog.Parameters.Add("@IdPedido", DbType.String).Value = idPedido;
                spLog.Parameters.Add("@IdVenta", DbType.String).Value = idVenta;
                spLog.Execute();
            }
            catch(BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la venta del pedido", ex);
            }
        }


        private void SaveImpuestosDetail(PedidoInfo document, int idPedidoDetail, List<ImpuestoDetailInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure spLog = new StoredProcedure(DocumentSchema, "PedidosImpuestosDetUPD", Connection, Transaction);
                    spLog.Parameters.Add("@ID", System.Data.DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = 0;
                    spLog.Parameters.Add("@IdPedidoDet", System.Data.DbType.Int32).Value = idPedidoDetail;
                    spLog.Parameters.Add("@IdPedido", System.Data.DbType.String).Value = document.Identity;
                    spLog.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
                    spLog.Parameters.Add("@IdImpuesto", System.Data.DbType.Int32).Value = i.Impuesto.Identity;
                    spLog.Parameters.Add("@Base", System.Data.DbType.Decimal).Value = i.Base;
                    spLog.Parameters.Add("@TipoFactor", System.Data.DbType.String).Value = i.TipoFactor;
                    spLog.Parameters.Add("@TasaOCuota", System.Data.DbType.String).Value = i.TasaOCuota;
                    spLog.Parameters.Add("@Importe", System.Data.DbType.Decimal).Value = i.Importe;
                    spLog.Parameters.Add("@TipoAplicacion", System.Data.DbType.String).Value = i.TipoAplicacion;
                    spLog.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos de la partida del pedido. " + document.Identity, ex);
            }
        }

        private void LoadImpuestosDetail(PedidoInfo pedido)
        {
            try
            {
                FunctionSQL function = new FunctionSQL(this.DocumentSchema, "fxPedidoImpuestosDetail", Connection, Transaction);

                function.Parameters.Add("@IdPedido", DbType.String).Value = pedido.Identity;
                function.Parameters.Add("@FechaSys", DbType.DateTime).Value = pedido.FechaSys;
                DataTable ImpuestosTable = function.GetTable();

                List<ImpuestoDetailInfo> Impuestos = DataTableUtils.ToList<ImpuestoDetailInfo>(ImpuestosTable);
                Impuestos.ForEach(i =>
                {
                    // A new ImpuestoService is built for each row, and each tax is looked up
                    // through the service's cache by IdImpuesto.
                    ImpuestoService service = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
                    i.Impuesto = service.GetDetailFromCache(i.IdImpuesto);
                });

                // This step depends on pedido.Details already being filled, which GetDetail gets
                // from the inherited load before it calls this method.
                pedido.Details.ForEach(detail =>
                {
                    detail.Impuestos = Impuestos.FindAll(i => i.IdDetail == detail.ID);
                });

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el detalle de impuestos del Pedido: " + pedido.Identity, ex);
            }
        }

        /// <summary>
        /// Writes the order-level tax summary with one PedidosImpuestosUPD call per entry. This
        /// carries only the tax, its amount and how it applies, with no base, factor or rate,
        /// unlike the per-line version. Each entry's Impuesto must be resolved.
        /// </summary>
        private void SaveImpuestos(PedidoInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure spLog = new StoredProcedure(DocumentSchema, "PedidosImpuestosUPD", Connection, Transaction);
                    spLog.Parameters.Add("@ID", System.Data.DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = 0;
                    spLog.Parameters.Add("@IdPedido", System.Data.DbType.String).Value = document.Identity;
                    spLog.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
                    spLog.Parameters.Add("@IdImpuesto", System.Data.DbType.Int32).Value = i.Impuesto.Identity;
                    spLog.Parameters.Add("@Importe", System.Data.DbType.Decimal).Value = i.Importe;
                    spLog.Parameters.Add("@TipoAplicacion", System.Data.DbType.String).Value = i.TipoAplicacion;
                    spLog.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos del Pedido: " + document.Identity, ex);
            }
        }

        /// <summary>
        /// Sets or clears the order's load date. A null argument is sent as DBNull so that the
        /// stored value is cleared rather than set to a default date.
        /// </summary>
        public void AplicarFehaCarga(string idPedido,DateTime? fechaCarga)
        {
            try
            {
                StoredProcedure spLog = new StoredProcedure(DocumentSchema, "PedidosAplicarFechaCarga", Connection, Transaction);
                
                spLog.Parameters.Add("@ID", DbType.String).Value = idPedido;               
                if (!fechaCarga.HasValue)
                {
                    spLog.Parameters.Add("@FechaCarga", DbType.DateTime).Value = DBNull.Value;
                }
                else {
                    spLog.Parameters.Add("@FechaCarga", DbType.DateTime).Value = fechaCarga.Value;
                }
                spLog.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aplicar la fecha de carga", ex);
            }
        }

        /// <summary>
        /// Records the loaded quantity (CantidadCAR) for a single order line, identified by the
        /// line's ID together with the order ID. Any error is wrapped in a BusinessException.
        /// </summary>
        public void AplicarCantidadCarga(int id,string idPedido, decimal cantidad)
        {
            try
            {
                StoredProcedure spLog = new StoredProcedure(DocumentSchema, "PedidosAplicarCantidadCarga", Connection, Transaction);
                spLog.Parameters.Add("@ID", DbType.Int32).Value = id;
                spLog.Parameters.Add("@IdPedido", DbType.String).Value = idPedido;
                spLog.Parameters.Add("@CantidadCAR", DbType.Decimal).Value = cantidad;
                
                spLog.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la cantidad de carga", ex);
            }
        }

        /// <summary>
        /// Loads the order through a fresh PedidoService on the same connection and transaction, so
        /// the overridden GetDetail fills in the client, products and line taxes that the other
        /// overload reads. It then delegates to that overload.
        /// </summary>
        public VentaInfo GenerarVenta(string idPedido, int idClienteVentas=0)
        {
            try
            {
                PedidoService service = new PedidoService(this.SessionID, this.Connection, this.Transaction);
                PedidoInfo pedido = service.GetDetail(idPedido);
                return GenerarVenta(pedido, idClienteVentas);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la venta del pedido [" + idPedido + "]", ex);
            }
        }

        /// <summary>
        /// Builds a sale from the order, saves and activates it, creates the inventory exit and the
        /// receivable, and writes the sale ID back onto the order, all in this order and on the
        /// shared transaction. A positive idClienteVentas bills that client instead, and zero or a
        /// negative value keeps the order's own sales client.
        /// </summary>
        public VentaInfo GenerarVenta(PedidoInfo pedido,
            int idClienteVentas=0)
        {
            try
            {
                Ventas.ClienteInfo Cliente;
                if (idClienteVentas > 0)
                {
                    Miratix.Business.Ventas.ClienteService clienteService = new Ventas.ClienteService(this.SessionID, this.Connection, this.Transaction);
                    Cliente = clienteService.GetDetailFromCache(idClienteVentas);
                }
                else
                {
                    Cliente = pedido.Cliente.ClienteVentas;
                }

                // The warehouse comes from the order's delivery route, and the business unit is
                // the first one of the order's branch. The currency is the one set for the
                // branch's company, and its decimals are later copied onto every tax line.
                RutasRepartoService rutasService = new RutasRepartoService(SessionID, Connection, Transaction);
                var rutaReparto = rutasService.GetDetailFromCache(pedido.IdRutaReparto);

                Ventas.SucursalService sucursalService = new Ventas.SucursalService(SessionID, Connection, Transaction);
                Ventas.SucursalInfo VentasSucursal = sucursalService.GetDetailFromCache(pedido.IdSucursal);

                Ventas.UnidadNegocioService unidadService = new Ventas.UnidadNegocioService(SessionID, Connection, Transaction);
                Ventas.UnidadNegocioInfo unidadVenta = unidadService.GetFirstUnidad(pedido.IdSucursal);

                Contabilidad.DivisaService divisaService = new Contabilidad.DivisaService(SessionID, Connection, Transaction);
                DivisaInfo divisa = divisaService.GetDetailByEmpresa(VentasSucursal.IdCompany);
                
                VentaService ventaService = new VentaService(SessionID, Connection, Transaction);
                // Only the header fields set below are filled. Other fields keep whatever Create
                // gives them until Update saves the sale.
                Ventas.VentaInfo venta = ventaService.Create();
                venta.IdDivisa = divisa.Identity;
                venta.IdCliente = Cliente.Identity;
                venta.CondicionesPago = Cliente.Deudor.CondicionesPago;
                venta.IdUnidadNegocio = unidadVenta.Identity;
                venta.IdAlmacen = rutaReparto.IdAlmacen;
                venta.IdSucursal = pedido.IdSucursal;

                // Each order line becomes one sale line. It uses the sold quantity CantidadVTA,
                // not the ordered or loaded quantity, and takes its unit of measure from the
                // article rather than from the order line.
                pedido.Details.ForEach(item =>
                {
                    Ventas.VentaArticuloDetail detail = new Ventas.VentaArticuloDetail();
                    detail.IdArticulo = item.Producto.IdArticulo;
                    detail.Codigo = item.Producto.Code;
                    detail.Cantidad = item.CantidadVTA;
                    detail.IdUnidadMedida = item.Producto.Articulo.IdUnidadMedida;

                    // When the sale goes to a different client than the order's own, the price and
                    // taxes are recalculated for that client and company, and the order line's
                    // discounts are not carried over. When it goes to the same client, the order
                    // line's price, its five discount percentages and amounts, and its taxes are
                    // copied.
                    if (Cliente.Identity!= pedido.Cliente.ClienteVentas.Identity)
                    {
                        Ventas.ArticuloService articulosService = new Ventas.ArticuloService(this.SessionID, this.Connection, this.Transaction);
                        Ventas.PrecioInfo precioInfo = articulosService.CalcularPrecio(item.Producto.IdArticulo, Cliente.Identity, VentasSucursal.IdCompany, 0);
                        detail.PrecioUnitario = precioInfo.PrecioBase;
                        precioInfo.Impuestos.ForEach(itemImpuesto =>
                        {
                            // On the recalculated path only the tax identifiers and factors are
                            // copied. Impuesto is not resolved here, unlike on the copy path
                            // below.
                            ImpuestoDetailInfo impuesto = new ImpuestoDetailInfo();
                            impuesto.DecimalesDivisa = divisa.Decimales;
                            impuesto.IdImpuesto = itemImpuesto.IdImpuesto;
                            impuesto.Base = itemImpuesto.Base;
                            impuesto.TipoFactor = itemImpuesto.TipoFactor;
                            impuesto.TasaOCuota = itemImpuesto.TasaOCuota;
                            impuesto.TipoAplicacion = itemImpuesto.TipoAplicacion;
                            impuesto.Clasificacion = itemImpuesto.Clasificacion;
                            detail.Impuestos.Add(impuesto);
                        });
                    }
                    else
                    {
                        detail.PrecioUnitario = item.PrecioUnitario;
                        detail.Descuentos.PorcentajeDescuento1 = item.Descuentos.PorcentajeDescuento1;
                        detail.Descuentos.PorcentajeDescuento2 = item.Descuentos.PorcentajeDescuento2;
                        detail.Descuentos.PorcentajeDescuento3 = item.Descuentos.PorcentajeDescuento3;
                        detail.Descuentos.PorcentajeDescuento4 = item.Descuentos.PorcentajeDescuento4;
                        detail.Descuentos.PorcentajeDescuento5 = item.Descuentos.PorcentajeDescuento5;
                        detail.Descuentos.Descuento1 = item.Descuentos.Descuento1;
                        detail.Descuentos.Descuento2 = item.Descuentos.Descuento2;
                        detail.Descuentos.Descuento3 = item.Descuentos.Descuento3;
                        detail.Descuentos.Descuento4 = item.Descuentos.Descuento4;
                        detail.Descuentos.Descuento5 = item.Descuentos.Descuento5;

                        item.Impuestos.ForEach(itemImpuesto =>
                        {
                            ImpuestoDetailInfo impuesto = new ImpuestoDetailInfo();
                            impuesto.DecimalesDivisa = divisa.Decimales;
                            impuesto.IdImpuesto = itemImpuesto.IdImpuesto;
                            impuesto.Base = itemImpuesto.Base;
                            impuesto.TipoFactor = itemImpuesto.TipoFactor;
                            impuesto.TasaOCuota = itemImpuesto.TasaOCuota;
                            impuesto.TipoAplicacion = itemImpuesto.TipoAplicacion;
                            impuesto.Clasificacion = itemImpuesto.Clasificacion;
                            // On the copy path each tax's Impuesto object is resolved from the
                            // cache with a new ImpuestoService per tax.
                            ImpuestoService impuestoService = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
                            impuesto.Impuesto = impuestoService.GetDetailFromCache(impuesto.IdImpuesto);
                            detail.Impuestos.Add(impuesto);
                        });
                    }
                    // The line is marked as added before it joins the sale, so that the sale's
                    // Update treats it as a new line.
                    detail.SetAdded();
                    venta.Details.Add(detail);
                });

                // The saved sale returned by Update replaces the local object. Activate,
                // GenerarSalida and the sale link all use its Identity and FechaSys, so this step
                // must run first.
                venta = ventaService.Update(venta);
                ventaService.Activate(venta.Identity);
                
                // The receivable's payment is built from the credit branch that shares the order's
                // branch ID. It uses that branch's default cash box and a single payment for the
                // order's Total.
                Miratix.Business.Credito.SucursalService sucursalCreditoService = new Credito.SucursalService(this.SessionID, this.Connection, this.Transaction);
                Miratix.Business.Credito.SucursalInfo sucursalCredito = sucursalCreditoService.GetDetailFromCache(pedido.IdSucursal);

                CobranzaFormaPagoDetail formaPagoDetail = new CobranzaFormaPagoDetail();
                formaPagoDetail.IdCaja = sucursalCredito.IdCajaPredeterminada;
                formaPagoDetail.FormaPagoDetail = new List<FormaPagoDetail>();
                FormaPagoDetail formaPago = new FormaPagoDetail();
                formaPago.FormaPago = new FormaPagoInfo();
                formaPago.Monto = pedido.Total;

                FormaPagoService fmoaPagoService = new FormaPagoService(this.SessionID, this.Connection, this.Transaction);
                // The payment form follows the order client's debtor, even when a different client
                // was billed. If the debtor has no payment form (0), GetDetail fills the new
                // FormaPagoInfo in place using code "01" for the credit branch. Otherwise the
                // debtor's form comes from the cache and replaces that object.
                if (pedido.Cliente.ClienteVentas.Deudor.IdFormaPago == 0)
                {
                    fmoaPagoService.GetDetail(sucursalCredito.Identity, "01", formaPago.FormaPago, true);
                }
                else
                {
                    formaPago.FormaPago  = fmoaPagoService.GetDetailFromCache(pedido.Cliente.ClienteVentas.Deudor.IdFormaPago);
                }
                formaPago.IdFormaPago = formaPago.FormaPago.Identity;
                formaPagoDetail.FormaPagoDetail.Add(formaPago);

                // The payment detail is serialized to a JSON string, placed under "formasPago",
                // and passed to GenerarCuentaPorCobrar inside the options under the key STEP_ARGS.
                JObject result = new JObject();
                result.Add("formasPago", JsonConvert.SerializeObject(formaPagoDetail));
                Dictionary<string, object> options = new Dictionary<string, object>();
                options.Add("STEP_ARGS", result);

                // The inventory exit uses the concept tagged SALES_SALIDA_VENTA. It is generated
                // before the receivable, and only then is the order linked to the sale.
                Miratix.Business.Inventario.ConceptoService conceptoService = new Inventario.ConceptoService(this.SessionID, this.Connection, this.Transaction);
                ConceptoInfo concepto =  conceptoService.GetDetailByTag("SALES_SALIDA_VENTA");
                
                ventaService.GenerarSalida(venta,concepto.Identity,venta.Identity, venta.FechaSys);
                ventaService.GenerarCuentaPorCobrar(venta, options);
                
                //EL PEDIDO TB SE TIENE QUE ACTUALIZAR
                this.ActualizarVenta(pedido.Identity,venta.Identity);

                return venta;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la venta del pedido [" + pedido.Identity + "]", ex);
            }
        }

        /// <summary>
        /// Convenience overload that writes the delivery date already held on the order object,
        /// keyed by its Identity and FechaSys.
        /// </summary>
        public void UpdateFechaEntrega(PedidoInfo pedido)
        {
            UpdateFechaEntrega(pedido.Identity, pedido.FechaSys, pedido.FechaEntrega);
        }

        /// <summary>
        /// Writes only the delivery date, and stamps the row with the session user, the local
        /// current time and the session workstation as audit values.
        /// </summary>
        public void UpdateFechaEntrega(string idPedido, DateTime fecha, DateTimeOffset fechaEntrega)
        {
            try
            {
                StoredProcedure spLog = new StoredProcedure(DocumentSchema, "PedidosFechaEntregaUPD", Connection, Transaction);
                spLog.Parameters.Add("@ID", DbType.String).Value = idPedido;
                spLog.Parameters.Add("@FechaSys", DbType.DateTime).Value = fecha;
                spLog.Parameters.Add("@FechaEntrega", DbType.DateTimeOffset).Value = fechaEntrega;
                spLog.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
                spLog.Parameters.Add("@LastUpdate", DbType.DateTime).Value = System.DateTime.Now;
                spLog.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
                spLog.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la fecha de entrega", ex);
            }
        }

		#region Constructors

		/// <summary>
		/// The fixed strings given to the base are the identifiers the inherited document logic
		/// works with. The connection and transaction stored here are the ones every procedure,
		/// function and helper service in this class is given.
		/// </summary>
		public PedidoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Distribution", "Pedidos", "PedidosDet", "DISTRIBUTION_PEDIDOS", "IdPedido", sessionID)
		{
			this.Connection = connection;
			this.Transaction = transaction;
		}

        /// <summary>
        /// The chained constructors pass a null transaction, then a null connection. The internal
        /// parameterless one uses Guid.Empty as the session.
        /// </summary>
        public PedidoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public PedidoService(Guid sessionID) : this(sessionID, null) { }

		internal PedidoService() : this(Guid.Empty)	{ }

		#endregion

		/// <summary>
		/// Returns a blank in-memory order without touching the database.
		/// </summary>
		public override PedidoInfo Create()
		{
			return new PedidoInfo();
		}
		/// <summary>
		/// Extends the inherited load, which fills DocInfo and the lines, by casting the header
		/// columns directly. Columns read without a DBNull check must hold values, or the cast
		/// throws. The load, delivery, collection and invoice dates are assigned only when present,
		/// and otherwise keep PedidoInfo's defaults.
		/// </summary>
		public override PedidoInfo GetDetail(string documentId)
		{
            PedidoInfo result = base.GetDetail(documentId);
            result.IdFormaVenta = (int)this.DocInfo["IdFormaVenta"];
            result.IdTipoPago = (int)this.DocInfo["IdTipoPago"];
            result.IdCliente = (int)this.DocInfo["IdCliente"];
            result.IdRutaPreventa = (int)this.DocInfo["IdRutaPreventa"];
            result.IdRutaReparto = (int)this.DocInfo["IdRutaReparto"];
            result.IdEstVen = (int)this.DocInfo["IdEstVen"];
            if (this.DocInfo["FechaCarga"] != DBNull.Value)
                result.FechaCarga = (DateTimeOffset)this.DocInfo["FechaCarga"];
             if (this.DocInfo["FechaEntrega"] != DBNull.Value)
                result.FechaEntrega = (DateTimeOffset)this.DocInfo["FechaEntrega"];
            if (this.DocInfo["FechaCobro"] != DBNull.Value)
                result.FechaCobro = (DateTimeOffset)this.DocInfo["FechaCobro"];

            result.IdTipoCaptura = (int)this.DocInfo["IdTipoCaptura"];
            result.Observaciones = this.DocInfo["Observaciones"].ToString();
            result.IdListaPrecios = (int)this.DocInfo["IdListaPrecios"];
            result.TotalDescuento = (decimal)this.DocInfo["TotalDescuento"];
            result.TotalCosto = (decimal)this.DocInfo["TotalCosto"];
            result.Flete = (decimal)this.DocInfo["Flete"];
            result.Comision = (decimal)this.DocInfo["Comision"];
            result.IdOrigen = (int)this.DocInfo["IdOrigen"];
            result.IdEmpleadoPreventa = (int)this.DocInfo["IdEmpleadoPreventa"];
            result.IdEmpleadoReparto = (int)this.DocInfo["IdEmpleadoReparto"];
            result.Referencia = this.DocInfo["Referencia"].ToString();
            result.FechaReferencia = (DateTime)this.DocInfo["FechaReferencia"];
            
            result.IdFactura = this.DocInfo["IdFactura"].ToString();
            if (this.DocInfo["FechaFactura"] != DBNull.Value)
                result.FechaFactura = (DateTime)this.DocInfo["FechaFactura"];

            // The client is loaded from the cache only for a positive IdCliente. With 0, Cliente
            // stays as PedidoInfo builds it.
            if (result.IdCliente > 0)
            {
                ClienteService ClienteService = new ClienteService(this.SessionID, this.Connection, this.Transaction);
                result.Cliente = ClienteService.GetDetailFromCache(result.IdCliente);
            }


            // Line taxes are attached last, because they are matched by ID against the lines the
            // base load has already mapped.
            LoadImpuestosDetail(result);
            return result;
		}

        /// <summary>
        /// After the inherited mapping, each line with a positive IdProducto gets its product and
        /// unit of measure from the cache. Lines with IdProducto 0 keep none.
        /// </summary>
        protected override void MapDetails(PedidoInfo document, DataTable details)
        {
            base.MapDetails(document, details);

            foreach (PedidoDetail detail in document.Details)
            {
                if (detail.IdProducto > 0)
                {
                    ProductosService ProductosService = new ProductosService(this.SessionID, this.Connection, this.Transaction);
                    detail.Producto = ProductosService.GetDetailFromCache(detail.IdProducto);

                    UnidadMedidaService unidadMedidaService = new UnidadMedidaService(this.SessionID, this.Connection, this.Transaction);
                    detail.UnidadMedida = unidadMedidaService.GetDetailFromCache(detail.IdUnidadMedida);
                }
                
            }
            
        }

        /// <summary>
        /// Adds the order's own header parameters to the inherited SPUpdate before base.Update is
        /// called, so they must be in place first. It then saves the tax summary and the delivery
        /// date for the saved order.
        /// </summary>
        public override PedidoInfo Update(PedidoInfo pedido)
		{
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = pedido.FechaAfectacion;

                   
            // 1900-01-01 at offset zero marks an unset date. If a delivery date is set but the
            // collection date is still unset, the collection date takes the delivery date. This
            // changes the caller's object. DateTimeOffset equality compares UTC instants, so only
            // that exact instant counts as unset.
            DateTimeOffset inicial = new DateTimeOffset(1900, 01, 01, 0, 0, 0,new TimeSpan(0,0,0));
            //Correccion #649 al momento de guardar la fecha de cobro
            if (pedido.FechaEntrega!=inicial && pedido.FechaCobro==inicial)
                pedido.FechaCobro = pedido.FechaEntrega;
         

            SPUpdate.Parameters.Add("@IdFormaVenta", DbType.Int32).Value = pedido.IdFormaVenta;
            SPUpdate.Parameters.Add("@IdTipoPago", DbType.Int32).Value = pedido.IdTipoPago;
            SPUpdate.Parameters.Add("@IdCliente", DbType.Int32).Value = pedido.IdCliente;
            SPUpdate.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = pedido.IdRutaPreventa;
            SPUpdate.Parameters.Add("@IdRutaReparto", DbType.Int32).Value = pedido.IdRutaReparto;
            
            SPUpdate.Parameters.Add("@IdEstVen", DbType.Int32).Value = pedido.IdEstVen;
            SPUpdate.Parameters.Add("@FechaEntrega", DbType.DateTimeOffset).Value = pedido.FechaEntrega;
            SPUpdate.Parameters.Add("@FechaCobro", DbType.DateTimeOffset).Value = pedido.FechaCobro;

            SPUpdate.Parameters.Add("@IdTipoCaptura", DbType.Int32).Value = pedido.IdTipoCaptura;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = pedido.Observaciones;
            SPUpdate.Parameters.Add("@IdListaPrecios", DbType.Int32).Value = pedido.IdListaPrecios;
            SPUpdate.Parameters.Add("@TotalDescuento", DbType.Decimal).Value = pedido.TotalDescuento;
            SPUpdate.Parameters.Add("@TotalCosto", DbType.Decimal).Value = pedido.TotalCosto;
            SPUpdate.Parameters.Add("@TotalCantidad", DbType.Decimal).Value = pedido.TotalCantidad;
            SPUpdate.Parameters.Add("@Subtotal", DbType.Decimal).Value = pedido.Subtotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = pedido.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = pedido.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = pedido.Total;
            SPUpdate.Parameters.Add("@Flete", DbType.Decimal).Value = pedido.Flete;
            SPUpdate.Parameters.Add("@Comision", DbType.Decimal).Value = pedido.Comision;
            SPUpdate.Parameters.Add("@IdOrigen", DbType.Int32).Value = pedido.IdOrigen;
            SPUpdate.Parameters.Add("@IdEmpleadoPreventa", DbType.Int32).Value = pedido.IdEmpleadoPreventa;
            SPUpdate.Parameters.Add("@IdEmpleadoReparto", DbType.Int32).Value = pedido.IdEmpleadoReparto;
            SPUpdate.Parameters.Add("@Referencia", DbType.String).Value = pedido.Referencia;
            SPUpdate.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = pedido.FechaReferencia;
            
            
            // The tax summary is saved under the saved order's Identity and FechaSys, but from the
            // caller's Impuestos list. The delivery date is then written again with audit values.
            PedidoInfo result = base.Update(pedido);
			SaveImpuestos(result, pedido.Impuestos);

            UpdateFechaEntrega(result);
			return result;
		}

        public override PedidoDetail CreateDetail()
        {
            return new PedidoDetail();
        }

        protected override void UpdateDetail(PedidoInfo document, PedidoDetail docDetail)
        {
            StoredProcedure spLog = new StoredProcedure(this.DocumentSchema, "PedidosDetUPD", Connection, Transaction);

            spLog.Parameters.Add("@ID", System.Data.DbType.Int32, System.Data.ParameterDirection.InputOutput).Value = docDetail.ID;

            spLog.Parameters.Add("@IdPedido", System.Data.DbType.String).Value = document.Identity;
            spLog.Parameters.Add("@FechaSys", System.Data.DbType.DateTime).Value = document.FechaSys;
            spLog.Parameters.Add("@Hora", System.Data.DbType.DateTimeOffset).Value = docDetail.Hora;
            spLog.Parameters.Add("@FechaCaptura", DbType.DateTimeOffset).Value = docDetail.FechaCaptura;
            spLog.Parameters.Add("@HoraInicio", System.Data.DbType.DateTimeOffset).Value = docDetail.HoraInicio;
            spLog.Parameters.Add("@HoraFin", System.Data.DbType.DateTimeOffset).Value = docDetail.HoraFin;
            spLog.Parameters.Add("@IdVenta", System.Data.DbType.String).Value = docDetail.IdVenta;
            spLog.Parameters.Add("@FechaVenta", System.Data.DbType.DateTime).Value = docDetail.FechaVenta;
            spLog.Parameters.Add("@IdProducto", System.Data.DbType.Int32).Value = docDetail.IdProducto;
            spLog.Parameters.Add("@IdUnidadMedida", DbType.Int32).Value =docDetail.IdUnidadMedida;
           
            spLog.Parameters.Add("@CantidadPTA", System.Data.DbType.Decimal).Value = docDetail.CantidadPTA;
            spLog.Parameters.Add("@CantidadCAR", System.Data.DbType.Decimal).Value = docDetail.CantidadCAR;
            spLog.Parameters.Add("@CantidadREC", System.Data.DbType.Decimal).Value = docDetail.CantidadREC;
            spLog.Parameters.Add("@CantidadVTA", System.Data.DbType.Decimal).Value = docDetail.CantidadVTA;
            spLog.Parameters.Add("@PrecioUnitario", System.Data.DbType.Decimal).Value = docDetail.PrecioUnitario;
            
           
            spLog.Parameters.Add("@PorcDescuento1", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento1;
            spLog.Parameters.Add("@PorcDescuento2", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento2;
            spLog.Parameters.Add("@PorcDescuento3", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento3;
            spLog.Parameters.Add("@PorcDescuento4", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento4;
            spLog.Parameters.Add("@PorcDescuento5", DbType.Decimal).Value = docDetail.Descuentos.PorcentajeDescuento5;
            spLog.Parameters.Add("@MontoDesc1", DbType.Decimal).Value = docDetail.Descuentos.Descuento1;
            spLog.Parameters.Add("@MontoDesc2", DbType.Decimal).Value = docDetail.Descuentos.Descuento2;
            spLog.Parameters.Add("@MontoDesc3", DbType.Decimal).Value = docDetail.Descuentos.Descuento3;
            spLog.Parameters.Add("@MontoDesc4", DbType.Decimal).Value = docDetail.Descuentos.Descuento4;
            spLog.Parameters.Add("@MontoDesc5", DbType.Decimal).Value = docDetail.Descuentos.Descuento5;


            spLog.Parameters.Add("@Referencia", DbType.String).Value = docDetail.Referencia;
            spLog.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = docDetail.FechaReferencia;

            spLog.Parameters.Add("@IdLote", DbType.Int32).Value = docDetail.IdLote;
            spLog.Parameters.Add("@NumSerie", DbType.String).Value = docDetail.NumSerie;
            spLog.Parameters.Add("@FechaCaducidad", DbType.DateTime).Value = docDetail.FechaCaducidad;

            spLog.Execute();
            // The returned line ID is converted and used only for the tax rows. docDetail.ID
            // itself is not updated here.
            int iddetalle = Convert.ToInt32(spLog.Parameters["@ID"].Value);

            SaveImpuestosDetail(document, iddetalle, docDetail.Impuestos);
            
        }

        /// <summary>
        /// Blocks any further change once the order's delivery route has been processed in the
        /// count for the order's collection date, by throwing a BusinessException that names the
        /// order.
        /// </summary>
        private void ValidaConteo(PedidoInfo pedido)
        {
            ConteoService conteoService = new ConteoService(this.SessionID, this.Connection, this.Transaction);
            if (conteoService.IsRutaProcesada(pedido.IdRutaReparto, pedido.FechaCobro))
            {
                throw new BusinessException("La ruta de reparto del pedido " + pedido.Identity + " ya fué procesada en el conteo.");
            }
        }

        /// <summary>
        /// The count check runs before every activity, whatever its tag. "APARTAR" reserves the
        /// order's load, and "APPLY" applies it. Tags are compared exactly and case-sensitively,
        /// and any other tag does nothing after the check.
        /// </summary>
        protected override void ApplyActivity(PedidoInfo document, DocumentTypeInfo docType, Kernel.Business.Activity activity, Dictionary<string, object> options)
        {
            ValidaConteo(document);

            if (activity.Tag == "APARTAR")
            {
                CargaFisicaService service = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                service.ApartarPedido(document);
            }
            else if (activity.Tag == "APPLY")
            {
                CargaFisicaService service = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                service.AplicarCargaPedido(document);
            }
        }

        /// <summary>
        /// Cancelling either "APARTAR" or "APPLY" calls the same CargaFisicaService cancel method,
        /// after the same count check. Other tags do nothing after the check.
        /// </summary>
        protected override void CancelActivity(PedidoInfo document, DocumentTypeInfo docType, Kernel.Business.Activity activity)
        {
            ValidaConteo(document);

            if (activity.Tag == "APARTAR")
            {
                CargaFisicaService service = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                service.CanelarAplicarCargaPedido(document);
            }
            else if (activity.Tag == "APPLY")
            {
                CargaFisicaService service = new CargaFisicaService(this.SessionID, this.Connection, this.Transaction);
                service.CanelarAplicarCargaPedido(document);
            }
        }

    }
}

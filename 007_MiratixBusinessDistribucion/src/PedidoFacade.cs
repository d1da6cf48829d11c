/*
 * Feeds orders into the sales flow. EncolarPedidosDispositivo hands a route, date and raw JSON
 * text to PedidoService as is. CreateFromJson parses a JSON array of orders, reprices every detail
 * line from the branch and client, saves each order and advances it with the APPLY step. Both
 * validate the session, report errors through HandlException and close the connection in finally.
 */
using System;

using Miratix.Kernel.Business;
using Miratix.Data;

using Miratix.Business.Ventas;

using Newtonsoft.Json.Linq;

namespace Miratix.Business.Distribucion
{
	public class PedidoFacade : DocumentFacade<PedidoInfo, PedidoDetail, PedidoService>
	{
		public PedidoFacade() : base(new PedidoService())
		{
		}

		public void EncolarPedidosDispositivo(Guid sessionID, Int32 IdRuta, DateTime Fecha, String JSONPedidos)
		{
			ValidateSession(sessionID);

			try {
				this.Connection = DataServices.OpenConnection();
				PedidoService svcPedido = new PedidoService(sessionID, this.Connection);

				svcPedido.EncolarPedidosDispositivo(IdRuta, Fecha, JSONPedidos);
			}
			catch(Exception e) {
				this.HandlException(e);
			}
			finally {
				DataServices.CloseConnection(this.Connection);
			}
		}

		public void CreateFromJson(Guid sessionID, string jsonPedidos)
		{
			ValidateSession(sessionID);

			try
			{

				// Parsing happens before a connection is opened, so malformed JSON fails first.
				// Every array element must be a JSON object, or the foreach cast throws.
				var objPedidos = JArray.Parse(jsonPedidos);

				this.Connection = DataServices.OpenConnection();
				ProductosService svcProducto = new ProductosService(sessionID, this.Connection, this.Transaction);
				ArticuloService svcArticulo = new ArticuloService(sessionID, this.Connection, this.Transaction);
				Ventas.SucursalService svcSucursal = new Ventas.SucursalService(sessionID, this.Connection, this.Transaction);
				Ventas.SucursalInfo infoSucursal = null;
				PedidoService svcPedido = null;
				PedidoInfo pedido;
				ProductosInfo producto;

				foreach (JObject objPedido in objPedidos)
				{
					pedido = objPedido.ToObject<PedidoInfo>();

					// The branch is read again only when an order's branch differs from the previous
					// one, so each order is priced against its own branch's company and sales zone.
					if (infoSucursal == null || infoSucursal.Identity != pedido.IdSucursal)
						infoSucursal = svcSucursal.GetDetailFromCache(pedido.IdSucursal);

					foreach (var detalle in pedido.Details)
					{
						producto = svcProducto.GetDetailFromCache(detalle.IdProducto);

						// The price is looked up by the product's article, the order's client, and
						// the branch's company and sales zone.
						var precio = svcArticulo.CalcularPrecio(producto.Articulo.Identity, pedido.IdCliente, infoSucursal.IdCompany, infoSucursal.IdZonaVenta);

						// Example: a base price of 100 with discounts summing 10, a transferred
						// tax of 14.4 and no retention gives PrecioNeto 104.4. With CantidadVTA 3,
						// Importe becomes 313.2.
						detalle.PrecioUnitario = precio.PrecioBase;
						detalle.Descuentos.PorcentajeDescuento1 = precio.Descuentos.PorcentajeDescuento1;
						detalle.Descuentos.PorcentajeDescuento2 = precio.Descuentos.PorcentajeDescuento2;
						detalle.Descuentos.PorcentajeDescuento3 = precio.Descuentos.PorcentajeDescuento3;
						detalle.Descuentos.PorcentajeDescuento4 = precio.Descuentos.PorcentajeDescuento4;
						detalle.Descuentos.PorcentajeDescuento5 = precio.Descuentos.PorcentajeDescuento5;
						detalle.Descuentos.Descuento1 = precio.Descuentos.Descuento1;
						detalle.Descuentos.Descuento2 = precio.Descuentos.Descuento2;
						detalle.Descuentos.Descuento3 = precio.Descuentos.Descuento3;
						detalle.Descuentos.Descuento4 = precio.Descuentos.Descuento4;
						detalle.Descuentos.Descuento5 = precio.Descuentos.Descuento5;
						detalle.Impuestos = precio.Impuestos;
						detalle.CantidadVTA = detalle.CantidadVTA;
						
						// Flags the repriced line as changed before the order is saved through
						// Update.
						detalle.SetModified();
					}

					svcPedido = new PedidoService(sessionID, this.Connection, this.Transaction);
					// The order returned by Update supplies the Identity passed to NextStep. An
					// exception here stops the loop, and orders handled in earlier iterations are
					// not revisited.
					pedido = svcPedido.Update(pedido);
					svcPedido.NextStep(pedido.Identity, "APPLY");
				}
			}
			catch (Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}
		}
	}
}

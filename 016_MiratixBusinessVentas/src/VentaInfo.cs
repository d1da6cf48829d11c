/*
 * Models a sale document made of VentaDetail lines and derives its money figures from those lines
 * instead of storing them. SubTotal, Descuentos and the tax summary skip lines whose State is
 * "DELETED". Impuestos groups line taxes by tax identity and application type, and the transferred
 * and withheld sums filter that summary by "T" and "R". Total combines these figures and rounds
 * them to Divisa.Decimales. Servicios and Articulos split the lines by IdServicio.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Miratix.Business.Inventario;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    [JsonObject]
    public class VentaInfo : DocumentInfo<VentaDetail>
    {
        /// <summary>
        /// Gets or sets el identificador de la venta a la que hace referencia.
        /// </summary>
        public string IdReferencia { get; set; }

        [Entity("Cliente", typeof(ClienteService), typeof(ClienteInfo))]
        public int IdCliente { get; set; }

        [Entity("Vendedor", typeof(VendedorService), typeof(VendedorInfo))]
        public int IdVendedor { get; set; }

        public int IdTerminal { get; set; }

        public string CondicionesPago { get; set; }

        public DateTimeOffset FechaPago { get; set; }

        public int IdListaPrecio { get; set; }

        public string Observaciones { get; set; }

        public string OrdenCompra { get; set; }

        [Measure("Cantidad")]
        public decimal TotalCantidad { get; set; }

        public int IdDivisa { get; set; }
        
        public decimal TipoCambio { get; set; }

        [Measure("Sub total")]
        public decimal SubTotal
        {
            get
            {
                // Unrounded: lines of 2 × 10.50 and 3 × 4.00 give 33.00.
                return Details.Where(d => d.State != "DELETED").
                    Sum(d => (d.Cantidad * d.PrecioUnitario));
            }
        }

        [Measure("Impuestos trasladados")]
        public decimal ImpuestosTrasladados
        {
            get
            {
                // Rebuilds the whole tax summary on each read.
                return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe);
            }
        }

        [Measure("Impuestos retenidos")]
        public decimal ImpuestosRetenidos
        {
            get
            {
                return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe);
            }
        }

        [Measure("Descuentos")]
        public decimal Descuentos
        {
            get
            {
                // Each line's discount total counts per unit, so 3 units with a 1.25 discount add
                // 3.75.
                return Details.Where(d => d.State != "DELETED").Sum(d => 
                    (d.Cantidad * d.Descuentos.Total));
            }
        }

        [Measure("Flete")]
        public decimal Flete { get; set; }

        [Measure("Comision")]
        public decimal Comision { get; set; }

        [Measure("Total")]
        public decimal Total
        {
            // Flete and Comision are left out of this sum. Only the final figure is rounded, away
            // from zero: with 2 decimals, 110.125 becomes 110.13. Math.Round throws if Decimales
            // is outside 0 to 28.
            get { return Math.Round((SubTotal - Descuentos+ ImpuestosTrasladados - ImpuestosRetenidos), Divisa.Decimales, MidpointRounding.AwayFromZero); }
        }

        public int IdOrigen { get; set; }

        public int IdAlmacen { get; set; }

        /// <summary>
        /// With JsonProperty, the serializer can set these internal setters, which code outside
        /// this assembly cannot.
        /// </summary>
        [JsonProperty]
        [Entity("Salida", typeof(SalidaService), typeof(SalidaInfo))]
        public string IdSalida { get; internal set; }

        [JsonProperty]
        public DateTime FechaSalida { get; internal set; }

        [JsonProperty]
        public string IdCuentaPorCobrar { get; internal set; }

        [JsonProperty]
        public DateTime FechaCuentaPorCobrar { get; internal set; }

        public int IdUnidadNegocio { get; set; }

        public int IdCaja { get; set; }

        public List<ImpuestoResumenInfo> Impuestos
        {
            get
            {
                List<ImpuestoResumenInfo> resumen = new List<ImpuestoResumenInfo>();
                // Flattens each live line's taxes into rows that carry the line quantity. It then
                // groups them by tax Identity and TipoAplicacion, so one tax used both as
                // transferred and as withheld forms two groups.
                var impuestos = from d in Details.Where(d => d.State != "DELETED").SelectMany(d => d.Impuestos, (d, i) => new { d, i }).Select(x => new { x.i.Impuesto, x.i.TipoAplicacion, Cantidad = x.d.Cantidad, x.i.Importe })
                                group d by new { IdImpuesto = d.Impuesto.Identity, d.TipoAplicacion } into g
                                select new
                                {
                                    IdImpuesto = g.Key.IdImpuesto,
                                    TipoAplicacion = g.Key.TipoAplicacion,
                                    Importe = g.Sum(x => Math.Round((x.Importe*x.Cantidad), Divisa.Decimales, MidpointRounding.AwayFromZero)),
                                    Details = g.ToList()
                                };
                ImpuestoResumenInfo info;
                foreach (var im in impuestos)
                {
                    info = new ImpuestoResumenInfo();
                    info.IdImpuesto = im.IdImpuesto;
                    // A group always has at least one element, so First() cannot throw. The first
                    // line's tax object stands for the whole group.
                    info.Impuesto = im.Details.First().Impuesto;
                    info.TipoAplicacion = im.TipoAplicacion;
                    info.Importe = im.Importe;

                    resumen.Add(info);
                }
                // A new list is built on every read, so edits to the returned list are not kept.
                return resumen;
            }
        }

        [JsonProperty]
        public AlmacenInfo Almacen { get; internal set; }

        [JsonProperty]
        public UnidadNegocioInfo UnidadNegocio { get; internal set; }

        [JsonProperty]
        public DivisaInfo Divisa { get; internal set; }

        [JsonProperty]
        public ClienteInfo Cliente { get; internal set; }

        [JsonProperty]
        public CuentaPorCobrarInfo CuentaPorCobrar { get; internal set; }

        [Kernel.Business.Details("Servicios")]
        [JsonIgnore]
        public List<VentaServicioDetail> Servicios
        {
            get
            {
                // Unlike the totals, this list includes DELETED lines. The cast throws if a line
                // with IdServicio above zero is not a VentaServicioDetail.
                return Details.FindAll(d => d.IdServicio > 0).Select(d => (VentaServicioDetail)d).ToList();
            }
        }

        [Kernel.Business.Details("Artículos")]
        [JsonIgnore]
        public List<VentaArticuloDetail> Articulos
        {
            get
            {
                // Lines whose IdServicio is zero or negative count as articles.
                return Details.FindAll(d => d.IdServicio <= 0).Select(d => (VentaArticuloDetail)d).ToList();
            }
        }

        /// <summary>
        /// Related records start as empty instances, so Total can read Divisa.Decimales without
        /// hitting a null reference.
        /// </summary>
        public VentaInfo()
        {
            IdReferencia = String.Empty;
            CondicionesPago = String.Empty;
            Observaciones = String.Empty;
            OrdenCompra = String.Empty;
            IdSalida = String.Empty;
            IdCuentaPorCobrar = String.Empty;
            Almacen = new AlmacenInfo();
            UnidadNegocio = new UnidadNegocioInfo();
            Divisa = new DivisaInfo();
            Cliente = new ClienteInfo();
            CuentaPorCobrar = new CuentaPorCobrarInfo();
        }
    }
}

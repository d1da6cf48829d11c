/*
 * Order document made of PedidoDetail lines, with header data such as route, customer, dates,
 * invoice reference and freight. Its totals are computed on every read from the current Details:
 * deleted lines are skipped, taxes are rounded per line and grouped, and Total combines the
 * results. With OptOut, Json.NET writes all public members including the computed totals. Those
 * totals have no setter, so they are not read back on deserialization.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Business.Inventario;
using Miratix.Business.Ventas;
using Miratix.Business.RH;
using Miratix.Business.Contabilidad;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class PedidoInfo : DocumentInfo<PedidoDetail>
    {
        public int IdFormaVenta { get; set; }
        public int IdTipoPago { get; set; }
        public int IdCliente { get; set; }
        public int IdRutaPreventa { get; set; }
        public int IdRutaReparto { get; set; }
        public int IdEstVen { get; set; }
        public DateTimeOffset FechaCarga { get; set; }
        public DateTimeOffset FechaEntrega { get; set; }
        public DateTimeOffset FechaCobro { get; set; }
        public int IdTipoCaptura { get; set; }
        public string Observaciones { get; set;}
        public int IdListaPrecios { get; set; }
        public decimal TotalDescuento { get; set;}
        public decimal TotalCosto { get; set;}
        /// <summary>
        /// Sums CantidadVTA over lines whose State is not DELETED.
        /// </summary>
        public decimal TotalCantidad { get { return this.Details.Where(d => d.State != "DELETED").Sum(d => d.CantidadVTA); } }

        /// <summary>
        /// Quantity times unit price, without rounding. For example, 3 × 10.50 plus 2 × 4.25 gives
        /// 40.00.
        /// </summary>
        [Measure("Sub total")]
        public decimal Subtotal { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.CantidadVTA * d.PrecioUnitario); } }

        [Measure("Impuestos trasladados")]
        public decimal ImpuestosTrasladados { get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); } }

        [Measure("Impuestos retenidos")]
        public decimal ImpuestosRetenidos { get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); } }

        /// <summary>
        /// Descuentos.Total is applied per unit: 3 units with a per-unit discount of 1.20
        /// contribute 3.60.
        /// </summary>
        [Measure("Descuentos")]
        public decimal TotalDescuentos { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.CantidadVTA * d.Descuentos.Total); } }

        /// <summary>
        /// Worked example: Subtotal 100, discounts 10, transferred taxes 14.4 and withheld 0 give
        /// 104.4. The sum is rounded to 4 decimals, with midpoints rounded away from zero.
        /// </summary>
        [Measure("Total")]
        public decimal Total { get { return decimal.Round(this.Subtotal - this.TotalDescuentos + this.ImpuestosTrasladados - this.ImpuestosRetenidos, 4, MidpointRounding.AwayFromZero); } }

        /// <summary>
        /// Rebuilt on each access, and also read by ImpuestosTrasladados and ImpuestosRetenidos, so
        /// every read of Total regroups the taxes.
        /// </summary>
        public List<ImpuestoResumenInfo> Impuestos 
        { 
            get
            {
                List<ImpuestoResumenInfo> impuestos=new List<ImpuestoResumenInfo>();

                // Like the other totals, deleted lines are filtered here, so their taxes
                // do not count. Taxes are grouped by tax identity and application type, and the
                // same tax can appear once as "T" and once as "R".
                var group = from d in this.Details
                            where d.State != "DELETED"
                            from i in d.Impuestos
                            select new { d, i } into a
                            select new { impuesto = a.i.Impuesto, tipoaplicacion = a.i.TipoAplicacion, cantidad = a.d.CantidadVTA, importe = a.i.Importe } into k
                            group k by new { idImpuesto = k.impuesto.Identity, tipoAplicacion = k.tipoaplicacion } into g
                            select new
                            {
                                g.Key.idImpuesto,
                                g.Key.tipoAplicacion,
                                total = g.Sum(x => decimal.Round(x.importe * x.cantidad, 4, MidpointRounding.AwayFromZero)),
                                detail = g.ToList()
                            };

                // Each line's Importe is per unit: it is multiplied by CantidadVTA and rounded to
                // 4 decimals before summing. Lines with quantities 3 and 2 and Importe 1.6 give
                // 4.8 + 3.2 = 8.0. The Impuesto object is taken from the group's first line.
                foreach (var v in group)
                {
                    ImpuestoResumenInfo impuesto = new ImpuestoResumenInfo();
                    impuesto.IdImpuesto = v.idImpuesto;
                    impuesto.Impuesto = v.detail.First().impuesto;
                    impuesto.TipoAplicacion = v.tipoAplicacion;
                    impuesto.Importe = v.total;
                    impuestos.Add(impuesto);
                }

                return impuestos;
            }
        }

        public decimal Flete {get;set;}
        public decimal Comision {get;set;}
        public int IdOrigen { get; set; }
        public int IdEmpleadoPreventa { get; set; }
        public int IdEmpleadoReparto { get; set; }
        public string Referencia { get; set; }
        public DateTime FechaReferencia { get; set; }
        public string IdFactura { get; set; }
        public DateTime FechaFactura { get; set; }

        /// <summary>
        /// The JsonProperty attribute lets Json.NET assign Cliente despite the internal setter.
        /// </summary>
        [JsonPropertyAttribute]
        public ClienteInfo Cliente { get; internal set; }

        /// <summary>
        /// Starts the strings empty and Cliente as a new object. Four dates start at the fixed 1900
        /// value rather than the type default. FechaCarga is not set here.
        /// </summary>
        public PedidoInfo()
        {
            this.Observaciones = string.Empty;
            this.Referencia = string.Empty;
            this.IdFactura = string.Empty;
            this.Cliente = new ClienteInfo();
            this.FechaCobro = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero);
            this.FechaEntrega = new DateTimeOffset(1900, 1, 1, 0, 0, 0, TimeSpan.Zero);
            this.FechaFactura = new DateTime(1900, 1, 1, 0, 0, 0);
            this.FechaReferencia = new DateTime(1900, 1, 1, 0, 0, 0);
        }
    }
}

/*
 * Describes one sale line: quantity, unit price, per-unit discounts and per-unit taxes, from which
 * the net unit price and line amount are computed on read. The constructor makes the tax list,
 * discounts and unit of measure non-null so these getters can run on a fresh line.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Miratix.Business.Inventario;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Miratix.Business.Ventas
{
    public class VentaDetail : DocumentDetail
    {
        [Entity("Articulo", typeof(ArticuloService), typeof(ArticuloInfo))]
        public int IdArticulo { get; set; }
        [Entity("Servicio", typeof(ServicioService), typeof(ServicioInfo))]
        public int IdServicio { get; set; }

        public int DecimalesDivisa { get; set; }
        public String Codigo { get; set; }
        public String Descripcion { get; set; }
        [Measure("Cantidad")]
        public decimal Cantidad { get; set; }
        public decimal CantidadDevolucion { get; set; }
        public int IdUnidadMedida { get; set; }
        [JsonProperty]
        public UnidadMedidaInfo UnidadMedida { get; internal set; }
        [Measure("Precio unitario")]
        public decimal PrecioUnitario { get; set; }
        /// <summary>
        /// Net unit price is PrecioUnitario minus Descuentos.Total plus "T" taxes minus "R" taxes,
        /// unrounded, e.g. 100 − 10 + 14.40 − 0 = 104.40.
        /// </summary>
        [Measure("Precio neto")]
        public decimal PrecioNeto { get { return PrecioUnitario - Descuentos.Total + Impuestos.Where(x => x.TipoAplicacion == "T").Sum(x => x.Importe) - Impuestos.Where(x => x.TipoAplicacion == "R").Sum(x => x.Importe); } }
        /// <summary>
        /// Scales the net unit price by Cantidad without rounding, e.g. 104.40 × 3 = 313.20.
        /// </summary>
        [Measure("Importe")]
        public decimal Importe { get { return PrecioNeto * Cantidad; } } 
        public int IdPromocion { get; set; }
        public decimal PorcentajeComision { get; set; }
        [Measure("Comisión")]
        public decimal MontoComision { get; set; }
        public int IdEstructuraComercial { get; set; }
        public DescuentosInfo Descuentos { get; set; }
        public List<ImpuestoDetailInfo> Impuestos { get; set; }
        /// <summary>
        /// Defaults to 2 currency decimals.
        /// </summary>
        public VentaDetail() : this(2) { }
        public VentaDetail(int decimalesDivisa)
        {
            this.Codigo = String.Empty;
            this.Descripcion = String.Empty;
            this.Impuestos = new List<ImpuestoDetailInfo>();
            this.Descuentos = new DescuentosInfo();            
            this.UnidadMedida = new UnidadMedidaInfo();
            this.DecimalesDivisa = decimalesDivisa;
        }
    }
}

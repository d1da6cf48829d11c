/*
 * Describes one received line, linked to an order line, article or service, unit and budget
 * category. It derives a per-unit net cost and a gross amount from its own cost, discounts and
 * taxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;
using Miratix.Business.Inventario;

namespace Miratix.Business.Compras
{
    public class RecepcionDetail : DocumentDetail
    {
        public Int32 IdOrdenDetRef { get; set; }
        [Entity("Artículo de compras", typeof(ArticuloService), typeof(ArticuloInfo))]
        public Int32 IdArticulo { get; set; }
        [Entity("Servicio de compras", typeof(ServicioService), typeof(ServicioInfo))]
        public Int32 IdServicio { get; set; }
        public String Codigo { get; set; }
        public String Descripcion { get; set; }
        [Measure("Cantidad")]
        public Decimal Cantidad { get; set; }
        public Int32 IdUnidadMedida { get; set; }
        [JsonProperty]
        public UnidadMedidaInfo UnidadMedida { get; internal set; }
        [Measure("Costo Unitario")]
        public Decimal CostoUnitario { get; set; }
        [Measure("Costo neto")]
        public Decimal CostoNeto { get { return this.CostoUnitario - this.Descuentos.Total + Impuestos.Where(x => x.TipoAplicacion == "T").Sum(x => x.Importe) - Impuestos.Where(x => x.TipoAplicacion == "R").Sum(x => x.Importe); } }
        [Measure("Importe")]
        public Decimal Importe { get { return CostoUnitario * Cantidad; } }
        public Int32 IdFlujo { get; set; }
        public Int32 IdDepartamento { get; set; }
        public DescuentosInfo Descuentos { get; set; }
        public List<ImpuestoDetailInfo> Impuestos { get; set; }
        /*
         * Presupuesto
         */
        [JsonProperty]
        public String IdPresupuesto { get; internal set; }
        [JsonProperty]
        public Int32 IdCategoriaPresupuestal { get; internal set; }


        /// <summary>
        /// Initializes the tax list and discounts so that CostoNeto can be read on a new instance.
        /// </summary>
        public RecepcionDetail()
        {
            Impuestos = new List<ImpuestoDetailInfo>();
            Descuentos = new DescuentosInfo();
            UnidadMedida = new UnidadMedidaInfo();
        }


    }
}

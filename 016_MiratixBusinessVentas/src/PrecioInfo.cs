/*
 * Result of a price calculation: net and base price, currency, exchange rate, five discounts and a
 * list of tax details, with the totals recomputed on every read.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Business.Ventas
{
    public class PrecioInfo
    {
        public PrecioInfo()
        {
            Impuestos = new List<ImpuestoDetailInfo>();
            Descuentos = new DescuentosInfo();
        }

        public Decimal PrecioNeto { get; set; }
        public Decimal PrecioBase { get; set; }
        public DivisaInfo Divisa { get; set; }
        public Decimal TipoCambio { get; set; } 
        /// <summary>
        /// Adds the five discount slots, so 10, 5, 0, 0, 0 gives 15; if Descuentos is set to null
        /// the getter throws.
        /// </summary>
        public Decimal TotalDescuentos { get { return this.Descuentos.Descuento1 + this.Descuentos.Descuento2 + this.Descuentos.Descuento3 + this.Descuentos.Descuento4 + this.Descuentos.Descuento5; } }
        /// <summary>
        /// Taxes coded "T" are summed here and "R" below, so entries T 16, T 4, R 10 give 20 and
        /// 10; other codes count in neither, and an empty list gives 0.
        /// </summary>
        public Decimal TotalImpuestosTrasladados { get { return this.Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe);   } }
        public Decimal TotalImpuestosRetenidos { get { return this.Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); } }
        
        public List<ImpuestoDetailInfo> Impuestos { get; set; }
        public DescuentosInfo Descuentos { get; set; }
    }
}

/*
 * A document detail line holding IdCuentaPorPagarTit, its date and five stored amounts (SubTotal,
 * Descuentos, both tax totals and Total) that ContrareciboInfo adds up.
 */
using System;

namespace Miratix.Business.Tesoreria
{
    public class ContrareciboDetail : Kernel.Business.DocumentDetail
    {
        public string IdCuentaPorPagarTit { get; set; }
        public DateTime FechaCuentaPorPagar { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Descuentos { get; set; }
        public decimal ImpuestosTrasladados { get; set; }
        public decimal ImpuestosRetenidos { get; set; }
        public decimal Total { get; set; }

        public ContrareciboDetail()
        {
            // The reference starts empty instead of null, while the amounts start at 0.
            this.IdCuentaPorPagarTit = string.Empty;
        }
    }
}

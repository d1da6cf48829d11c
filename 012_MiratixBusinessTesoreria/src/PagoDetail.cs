/*
 * A payment line tied to a CuentaPorPagar and an IdContrareciboTit. It stores proportion, amounts,
 * balance and due date. Its transferred and withheld tax totals are recomputed on each read from
 * the ImpuestoDetailInfo list, by TipoAplicacion code.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Business.Tesoreria
{
    public class PagoDetail : Kernel.Business.DocumentDetail
    {
        public string IdCuentaPorPagar { get; set; }
        public DateTime FechaCuentaPorPagar { get; set; }
        public decimal Proporcion { get; set; }
        public decimal Importe { get; set; }
        [Measure("Sub total")]
        public decimal SubTotal { get; set; }
        public string IdContrareciboTit { get; set; }
        public DateTime Vencimiento { get; set; }
        public decimal Total { get; set; }
        public decimal Saldo { get; set; }

        public List<ImpuestoDetailInfo> Impuestos { get; set; }

        [Measure("Impuestos trasladados")]
        public decimal ImpuestosTrasladados
        {
            // Sums Importe of entries coded "T". For example, a T of 16 and an R of 10 give 16
            // here and 10 in ImpuestosRetenidos. Other codes fall in neither total.
            get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); }
        }
        [Measure("Impuestos retenidos")]
        public decimal ImpuestosRetenidos
        {
            get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); }
        }

        public CuentaPorPagarInfo CuentaPorPagar { get; set; }

        public PagoDetail()
        {
            // A fresh line carries an empty CuentaPorPagarInfo rather than null. Impuestos starts
            // as an empty list, so both tax getters return 0 until taxes are added.
            CuentaPorPagar = new CuentaPorPagarInfo();
            this.IdCuentaPorPagar = string.Empty;
            this.IdContrareciboTit = string.Empty;
            this.Impuestos = new List<ImpuestoDetailInfo>();
        }
    }
}

/*
 * A single statement movement with separate retiros and depósitos amounts, reference fields and
 * three independent reconciliation flags. EstadoCuentaBancarioInfo filters on these flags and
 * amounts.
 */
using System;

namespace Miratix.Business.Tesoreria
{
    public class EstadoCuentaBancarioDetail : Kernel.Business.DocumentDetail
    {
        public DateTime FechaMovimiento { get; set; }
        public string Concepto { get; set; }
        public decimal ImporteRetiros { get; set; }
        public decimal ImporteDepositos { get; set; }
        public string Referencia { get; set; }
        public bool Conciliado { get; set; }
        public bool ConciliadoDorrivan { get; set; }
        public bool ConciliadoContpac { get; set; }
        public int ConciliadoReferencia { get; set; }

        public string IdDocumentoRef { get; set; }
        public DateTime FechaDocumentoRef { get; set; }

        /// <summary>
        /// ConciliadoDorrivan and ConciliadoContpac keep their false default. Amounts start at 0,
        /// and the header totals count only positive amounts, so a new line counts as neither a
        /// deposit nor a withdrawal.
        /// </summary>
        public EstadoCuentaBancarioDetail()
        {
            this.FechaMovimiento = new DateTime(1900, 1, 1);
            this.Concepto = string.Empty;
            this.Referencia = string.Empty;

            this.IdDocumentoRef = string.Empty;
            this.FechaDocumentoRef = new DateTime(1900, 1, 1);

            this.ImporteRetiros = 0;
            this.ImporteDepositos = 0;
            this.Conciliado = false;
            this.ConciliadoReferencia = 0;
        }
    }
}

/*
 * Header of a FichaCargo document with origin, reference, reference date, amount and beneficiary
 * and concept ids. The constructor makes both strings start as empty rather than null before they
 * reach the update parameters.
 */
namespace Miratix.Business.Tesoreria
{
    using System;
    using Miratix.Kernel.Business;


    public class FichaCargoInfo : DocumentInfo<FichaCargoDetail>
    {
        public string Origen { get; set; }
        public string Referencia { get; set; }
        public DateTime FechaReferencia { get; set; }
        public decimal Monto { get; set; }
        public int IdBeneficiario { get; set; }
        public int IdConcepto { get; set; }

        public FichaCargoInfo()
        {
            this.Origen = String.Empty;
            Referencia = string.Empty;
        }
    }
}

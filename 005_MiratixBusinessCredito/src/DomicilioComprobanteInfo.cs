/*
 * Carries a debtor's fiscal address and branch address as text; the constructor sets both to empty
 * strings, so neither is null after construction.
 */
namespace Miratix.Business.Credito
{
    public class DomicilioComprobanteInfo
    {
        #region IdDeudor
        public int IdDeudor { get; set; }
        #endregion

        #region DomicilioFiscal
        public string DomicilioFiscal { get; set; }
        #endregion

        #region DomicilioSucursal
        public string DomicilioSucursal { get; set; }
        #endregion

        public DomicilioComprobanteInfo()
        {
            DomicilioFiscal = string.Empty;
            DomicilioSucursal = string.Empty;
        }
    }
}

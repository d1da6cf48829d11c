/*
 * Pairs a debtor id with its company name. The name defaults to an empty string, so it is not null
 * after construction.
 */
namespace Miratix.Business.Credito
{
    public class RazonSocialComprobanteInfo
    {
        #region IdDeudor
        public int IdDeudor { get; set; }
        #endregion

        #region RazonSocial
        public string RazonSocial { get; set; }
        #endregion

        public RazonSocialComprobanteInfo()
        {
            this.RazonSocial = string.Empty;
        }
    }
}

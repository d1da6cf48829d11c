/*
 * Groups the payment-method lines recorded for one cash register, identified by IdCaja.
 */
using System.Collections.Generic;

using Miratix.Kernel.Business;
namespace Miratix.Business.Credito
{
    public class CobranzaFormaPagoDetail
    {
        #region IdCaja
        public int IdCaja { get; set; }
        #endregion IdCaja

        #region FormaPagoDetail
        public List<FormaPagoDetail> FormaPagoDetail{ get; set; }
        #endregion FormaPagoDetail

        public CobranzaFormaPagoDetail()
        {
            // Starts with an empty list so callers can add lines without a null check.
            this.FormaPagoDetail = new List<FormaPagoDetail>();
        }
    }
}

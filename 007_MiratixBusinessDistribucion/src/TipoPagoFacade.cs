/*
 * Exposes the generic catalog facade operations for payment types, backed by a fresh
 * TipoPagoService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class TipoPagoFacade : CatalogFacade<TipoPagoInfo, TipoPagoService>
    {
        #region Constructors

        public TipoPagoFacade() : base(new TipoPagoService()) { }
        #endregion
    }
}

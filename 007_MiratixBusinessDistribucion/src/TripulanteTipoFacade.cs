/*
 * Exposes the generic catalog facade operations for crew types, backed by a fresh
 * TripulanteTipoService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    public class TripulanteTipoFacade : CatalogFacade<TripulanteTipoInfo, TripulanteTipoService>
    {
        #region Constructors

        public TripulanteTipoFacade() : base(new TripulanteTipoService()) { }
        #endregion
    }
}

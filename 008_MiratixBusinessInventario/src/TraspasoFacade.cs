/*
 * Exposes warehouse-to-warehouse transfer documents through the generic document facade, built on
 * a new TraspasoService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    public class TraspasoFacade : DocumentFacade<TraspasoInfo, TraspasoDetail, TraspasoService>
    {
        public TraspasoFacade() : base(new TraspasoService())
        {
        }
    }
}

/*
 * Exposes CatalogFacade operations for LlantaModeloInfo through a LlantaModeloService built with
 * its parameterless constructor.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class LlantaModeloFacade : CatalogFacade<LlantaModeloInfo, LlantaModeloService>
    {
        #region Constructors

        public LlantaModeloFacade() : base(new LlantaModeloService())
        { }

        #endregion
    }
}

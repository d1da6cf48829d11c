/*
 * Exposes CatalogFacade operations for RefrigeradorInfo through a RefrigeradorService built with
 * its parameterless constructor, adding nothing of its own.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class RefrigeradorFacade : CatalogFacade<RefrigeradorInfo, RefrigeradorService>
    {
        #region Constructors
        public RefrigeradorFacade()
            : base(new RefrigeradorService())
        { }
        #endregion
    }
}

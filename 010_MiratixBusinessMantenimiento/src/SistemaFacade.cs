/*
 * Exposes CatalogFacade operations for SistemaInfo through a SistemaService built with its
 * parameterless constructor.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class SistemaFacade : CatalogFacade<SistemaInfo, SistemaService>
    {
        #region Constructors

        public SistemaFacade()
            : base(new SistemaService())
        { }

        #endregion
    }
}

/*
 * Exposes CatalogFacade operations for SoftwareContactoInfo through a SoftwareContactoService
 * built with its parameterless constructor, with no extra members.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class SoftwareContactoFacade : CatalogFacade<SoftwareContactoInfo, SoftwareContactoService>
    {
        #region Constructors

        public SoftwareContactoFacade()
            : base(new SoftwareContactoService())
        { }
        #endregion
    }
}

/*
 * Exposes CatalogFacade operations for PiezaInfo through a PiezaService built with its
 * parameterless constructor.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class PiezaFacade : CatalogFacade<PiezaInfo, PiezaService>
    {
        #region Constructors

        public PiezaFacade()
            : base(new PiezaService())
        { }

        #endregion
    }
}

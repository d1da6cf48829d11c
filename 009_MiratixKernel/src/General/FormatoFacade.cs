/*
 * Binds the format catalog info type to its service, inheriting all catalog operations from the
 * base facade with no additions.
 */
namespace Miratix.Kernel.General
{
    using Miratix.Data;

    using Miratix.Kernel.Business;

    public class FormatoFacade : CatalogFacade<FormatoInfo, FormatoService>
    {
        #region Constructor's

        public FormatoFacade()
            : base(new FormatoService())
        {
        }

        #endregion
    }
}

/*
 * Catalog facade for EmpresaInfo records, with all operations inherited from CatalogFacade.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class EmpresaFacade : CatalogFacade<EmpresaInfo, EmpresaService>
    {
        #region "Constructors"
        public EmpresaFacade()
            : base(new EmpresaService())
        {

        }
        #endregion
    }
}

/*
 * Catalog facade for company data in the credit module, adding nothing to the CatalogFacade base
 * built over an EmpresaService.
 */
using Miratix.Kernel.Business;
using Miratix.Data;

using Miratix.Kernel.Security;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Implementación del Facades sobre Empresa
    /// </summary>
    public class EmpresaFacade : CatalogFacade<EmpresaInfo, EmpresaService>
    {
        public EmpresaFacade()
            : base(new EmpresaService())
        {
        }
    }
}

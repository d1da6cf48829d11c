/*
 * Gives callers Empresa catalog operations through CatalogFacade with EmpresaInfo and
 * EmpresaService.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    public class EmpresaFacade : CatalogFacade<EmpresaInfo, EmpresaService>
    {
        public EmpresaFacade()
            : base(new EmpresaService())
        {
        }
    }
}

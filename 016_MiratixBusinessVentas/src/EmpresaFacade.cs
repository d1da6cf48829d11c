/*
 * Wires EmpresaInfo catalog operations to EmpresaService; all behavior comes from CatalogFacade.
 */
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    public class EmpresaFacade : Miratix.Kernel.Business.CatalogFacade<EmpresaInfo, EmpresaService>
    {
        public EmpresaFacade()
            : base(new EmpresaService())
        {

        }
    }

}

/*
 * Hierarchy facade for PuestoInfo, built on a new PuestoService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class PuestoFacade : HierarchyFacade<PuestoInfo,PuestoService>
    {
        public PuestoFacade():
            base(new PuestoService())
        {

        }
    }
}

/*
 * Hierarchy facade for FormaVentaInfo over FormaVentaService; it adds no members of its own.
 */
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
    public class FormaVentaFacade : HierarchyFacade<FormaVentaInfo, FormaVentaService>
    {
        public FormaVentaFacade() : base(new FormaVentaService()) { }
    }
}

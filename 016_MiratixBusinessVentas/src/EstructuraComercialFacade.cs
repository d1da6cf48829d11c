/*
 * Wires EstructuraComercialInfo operations to EstructuraComercialService; everything else comes
 * from the inherited HierarchyFacade.
 */
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    public class EstructuraComercialFacade : HierarchyFacade<EstructuraComercialInfo, EstructuraComercialService>
    {
        public EstructuraComercialFacade()
            : base(new EstructuraComercialService())
        {
        }
    }
}

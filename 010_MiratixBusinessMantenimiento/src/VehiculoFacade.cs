/*
 * Facade that adds nothing to CatalogFacade except constructing it with a parameterless
 * VehiculoService.
 */
using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Business.Mantenimiento
{
    public class VehiculoFacade : CatalogFacade<VehiculoInfo, VehiculoService>
    {
        public VehiculoFacade()
            : base(new VehiculoService())
        { }
    }
}

/*
 * Catalog facade for branches; all of its behaviour comes from CatalogFacade with a
 * SucursalService.
 */
using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Business.Ventas
{
    public class SucursalFacade : CatalogFacade<SucursalInfo,SucursalService>
    {
        public SucursalFacade() : base(new SucursalService()) { }    
    }
}

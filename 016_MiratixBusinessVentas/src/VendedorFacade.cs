/*
 * Catalog facade for sellers; all of its behaviour comes from CatalogFacade over a
 * VendedorService.
 */
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    public class VendedorFacade :CatalogFacade<VendedorInfo,VendedorService>
    {
        public VendedorFacade() : base(new VendedorService()) { }
    }
}

/*
 * Catalog facade for budget categories that adds nothing to its base class except supplying a
 * CategoriasPresupuestalesService.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class CategoriasPresupuestalesFacade : CatalogFacade<CategoriasPresupuestalesInfo, CategoriasPresupuestalesService>
    {
        public CategoriasPresupuestalesFacade() : base(new CategoriasPresupuestalesService())
        {
        }
    }
}

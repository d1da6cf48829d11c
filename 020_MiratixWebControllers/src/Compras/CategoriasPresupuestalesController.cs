/*
 * Publishes the budget category catalog at api/compras/categorias-presupuestales using only the
 * endpoints inherited from CatalogController, backed by a new CategoriasPresupuestalesFacade.
 */
using Miratix.Business.Compras;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/categorias-presupuestales")]
    public class CategoriasPresupuestalesController : CatalogController<CategoriasPresupuestalesFacade, CategoriasPresupuestalesService, CategoriasPresupuestalesInfo>
    {
        public CategoriasPresupuestalesController()
            : base(new CategoriasPresupuestalesFacade())
        {
        }
    }
}

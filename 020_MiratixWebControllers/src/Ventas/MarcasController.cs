/*
 * Serves api/ventas/marcas with only the generic CatalogController actions, backed by a new
 * MarcasFacade.
 */
using Miratix.Business.Ventas;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.ventas
{
    [Route("api/ventas/marcas")]
    public class MarcasController: CatalogController<MarcasFacade, MarcasService, MarcasInfo>
    {
        public MarcasController() :base(new MarcasFacade()) { }
    }
}

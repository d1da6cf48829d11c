/*
 * Exposes the distribution centres catalog only through the operations inherited from
 * CatalogController, backed by a CentrosFacade.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/distribucion/centros")]
    public class CentrosController : CatalogController<CentrosFacade, CentrosService, CentrosInfo>
    {
        public CentrosController() : base(new CentrosFacade())
        {
        }
    }
}

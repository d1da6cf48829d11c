/*
 * Exposes the municipalities catalog at api/kernel/general/municipios and relies entirely on the
 * CatalogController actions backed by a new MunicipioFacade.
 */
using Miratix.Kernel.General;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.General
{

    [Route("api/kernel/general/municipios")]
    public class MunicipioController : CatalogController<MunicipioFacade, MunicipioService, MunicipioInfo>
    {
        public MunicipioController() : base(new MunicipioFacade())
        {
        }
    }

}

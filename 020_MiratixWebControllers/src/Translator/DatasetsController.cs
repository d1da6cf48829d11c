/*
 * Exposes the translator datasets catalog at api/translator/datasets via CatalogController and a
 * new DatasetFacade.
 */
using Miratix.Business.Translator;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Translator
{
    [Route("api/translator/datasets")]
    public class DatasetsController : CatalogController<DatasetFacade, DatasetService, DatasetInfo>
    {
        public DatasetsController() : base(new DatasetFacade()) { }
    }
}

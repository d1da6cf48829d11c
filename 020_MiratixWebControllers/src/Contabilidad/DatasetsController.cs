/*
 * Publishes the dataset catalog at api/contabilidad/datasets using only the actions inherited from
 * CatalogController, bound to DatasetFacade.
 */
using Miratix.Business.Contabilidad;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;


namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/datasets")]
    public class DatasetsController : CatalogController<DatasetFacade, DatasetService, DatasetInfo>
    {
        public DatasetsController() : base(new DatasetFacade())
        { }

    }
}

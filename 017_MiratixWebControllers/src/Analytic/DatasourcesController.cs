/*
 * Adds a list endpoint for datasources, returning the DataTable the facade loads for idSucursal
 * under the current SessionID.
 */
using System;
using System.Data;
using Miratix.Business.Analytic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using Miratix.Kernel;
using GraphInfo = Miratix.Business.Analytic.GraphInfo;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/analytic/datasources")]
    public class DatasourcesController : Kernel.CatalogController<DatasourceFacade, DatasourceService, DatasourceInfo>
    {
        public DatasourcesController()
            :base(new DatasourceFacade())
        {
        }
        [HttpGet, Route("datasource-list")]
        public DataTable LoadList(int idSucursal)
        {
            // Pre-filled empty table: if the facade throws, HandleException is called and the
            // caller still gets an empty DataTable instead of null.
            DataTable information = new DataTable();
            try
            {
                // Local facade instance; the base Facade is not used here.
                DatasourceFacade provider = new DatasourceFacade();
                information = provider.LoadList(SessionID, idSucursal);
            }
            catch (Exception error)
            {
                HandleException("Error al obtener la lista de DataSourceType ", error);
            }
            return information;
        }
    }
}

/*
 * Adds a list endpoint for datasource types to the catalog controller, returning the rows the
 * facade loads for a given idSucursal as a DataTable.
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
    [Route("api/analytic/datasourcestype")]
    public class DatasourceTypeController : Kernel.CatalogController<DatasourceTypeFacade, DatasourceTypeService, DatasourceTypeInfo>
    {
        public DatasourceTypeController()
            :base(new DatasourceTypeFacade())
        {
        }
        [HttpGet, Route("datasourcetype-list")]
        public DataTable LoadList(int idSucursal)
        {
            // Starts with an empty table, so a failure still returns an empty DataTable with no
            // columns rather than null.
            DataTable information = new DataTable();
            try
            {
                // Uses a local facade, leaving the base Facade untouched.
                DatasourceTypeFacade provider = new DatasourceTypeFacade();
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

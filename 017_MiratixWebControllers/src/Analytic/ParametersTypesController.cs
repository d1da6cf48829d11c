/*
 * Adds a parameter-type list endpoint that loads rows for idSucursal through a local
 * ParameterTypeFacade and returns them as a DataTable.
 */
using System;
using System.Data;
using Miratix.Business.Analytic;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;
using Newtonsoft.Json.Linq;
using Miratix.Kernel;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/analytic/parameters-types")]
    public class ParametersTypesController : Kernel.CatalogController<ParameterTypeFacade, ParameterTypeService, ParameterTypeInfo>
    {
        public ParametersTypesController()
            : base(new ParameterTypeFacade())
        {
        }
        [HttpGet, Route("parametertype-list")]
        public DataTable LoadList(int idSucursal)
        {
            // A failed load still returns this empty DataTable, never null, after HandleException
            // is called with a fixed message.
            DataTable information = new DataTable();
            try
            {
                // A new facade is created for each call; the base Facade is not touched.
                ParameterTypeFacade provider = new ParameterTypeFacade();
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

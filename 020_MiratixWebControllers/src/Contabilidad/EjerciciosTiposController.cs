/*
 * Serves the fiscal-year type catalog and adds a list action filtered by branch.
 */
using System;
using System.Data;
using Miratix.Business.Contabilidad;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;


namespace Miratix.Web.Controllers.Contabilidad
{
    [Route("api/contabilidad/ejercicios-tipos")]
    public class EjerciciosTiposController : CatalogController<EjercicioTipoFacade, EjercicioTipoService, EjercicioTipoInfo>
    {
        public EjerciciosTiposController() : base(new EjercicioTipoFacade())
        { }


        [HttpGet()]
        [Route("load-list")]
        public DataTable LoadList(int IdSucursal) {
            // Starts empty, so a failed facade call yields a table with no rows; the list is keyed
            // by branch id, not by company.
            DataTable dataTable = new DataTable();
            try {
                dataTable = this.Facade.LoadList(SessionID, IdSucursal);
            }
            catch(Exception ex) {
                HandleException("Mensaje de error", ex);
            }
            return dataTable;
        }
    }
}

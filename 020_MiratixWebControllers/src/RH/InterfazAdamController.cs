/*
 * Serves api/rh/interfaz-adam: a paged branch search, a query of employees to interface for a date
 * range, department, companies and branch, and saving and reading of single InterfazAdamInfo
 * records. The class derives from BaseController rather than a catalog base, so each action builds
 * its own InterfazAdamFacade and passes the session id first. Search makes a count call and a page
 * call with the same conditions. Each action returns null after HandleException.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;
using System.Linq;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/interfaz-adam")]
    public class InterfazAdamController : BaseController
    {
        
        [HttpPost]
        [Route("search")]
        public SearchResult Search(int idBranch,[FromBody]SearchRequest request)
        {
            try
            {            
                SearchResult searchResult = new SearchResult();
                if (request != null)
                {
                    // When the request is not paged, the index stays 0; otherwise it is PageIndex
                    // plus one, so a client page 0 becomes 1 and page 4 becomes 5.
                    int pageIndex = 0;
                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;

                    var facade = new InterfazAdamFacade();
                    // Both calls receive the same Conditions, so the total matches the filter that
                    // produced the page.
                    searchResult.TotalRows = facade.GetTotalRecords(SessionID, idBranch, request.Conditions);
                    searchResult.Rows = facade.Search(SessionID, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);                   
                }
                else
                {
                    var facade = new InterfazAdamFacade();
                    searchResult.TotalRows = facade.GetTotalRecords(SessionID, idBranch, null);
                    // A missing body falls back to an unfiltered count and the first page of 20
                    // rows with no ordering.
                    searchResult.Rows = facade.Search(SessionID, idBranch, null, null, 1, 20);
                }     
                return searchResult;
            }
                catch(Exception ex)
                {
                    this.HandleException("Error al ejecutar la búsqueda.", ex);
                    return null;
                }
        }

        [HttpGet]
        [Route("get-employes")]
        public DataTable GetEmpleadosInterfazar(DateTime fechaIni, DateTime fechaFin, int idDepartamento, int idEmpresaAdam, int idSucursal, int idEmpresa)
        {
            try
            {
                var facade = new InterfazAdamFacade();
                // The six query values are forwarded after the session id in their declared order;
                // fechaIni and fechaFin are not checked against each other here.
                return facade.GetEmpleadosInterfazar(SessionID,fechaIni,fechaFin,idDepartamento,idEmpresaAdam, idSucursal, idEmpresa);
            }
            catch(Exception ex)
            {
                this.HandleException("Error al ejecutar la búsqueda.", ex);
                return null;
            }
        }
            
        [HttpPost]
        [Route("update")]
        public InterfazAdamInfo Update([FromBody]InterfazAdamInfo info)
        {
            try
            {
                var facade = new InterfazAdamFacade();
                return facade.Update(this.SessionID, info);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al actualizar la información.", ex);
                return null;
            }
        }

        [HttpGet]
        [Route("get-detail")]
        public InterfazAdamInfo GetDetail(int idInterfazAdam)
        {
            try
            {
                // Returns the facade's record for idInterfazAdam, or null once HandleException has
                // been called.
                var facade = new InterfazAdamFacade();
                return facade.GetDetail(this.SessionID, idInterfazAdam);
            }
            catch (Exception ex)
            {
                this.HandleException("Error al actualizar la información.", ex);
                return null;
            }
        }
    }
}

/*
 * Handles api/rh/evaluacion-kardex with three actions, each creating its own
 * EvaluacionKardexFacade: read one evaluation by id, save one from the request body, and run a
 * paged search for a branch. Search makes two facade calls with the same conditions, a total count
 * and one page of rows, so the client can size its pager. Errors go to HandleException, and the
 * action then returns null.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/evaluacion-kardex")]
    public class EvaluacionKardexController : BaseController
    {
        [HttpGet]
        [Route("get-detail")]
        public EvaluacionKardexInfo GetDetail(int identity)
        {
            try
            {
                var facade = new EvaluacionKardexFacade();
                return facade.GetDetail(this.SessionID, identity);
            }
            catch(Exception ex)
            {
                this.HandleException("Error al consultar la evaluación del kardex.", ex);
                return null;
            }
        }

        [HttpPost]
        [Route("update")]
        public EvaluacionKardexInfo Update([FromBody]EvaluacionKardexInfo info)
        {
            try
            {
                var facade = new EvaluacionKardexFacade();
                return facade.Update(this.SessionID, info);
            }
            catch(Exception ex)
            {
                this.HandleException("Error al actualizar la información.", ex);
                return null;
            }
        }

        [HttpPost]
        [Route("search")]
        public SearchResult Search(int idBranch,[FromBody]SearchRequest request)
        {
            try
            {            
                SearchResult searchResult = new SearchResult();
                if (request != null)
                {
                    // pageIndex stays 0 when the request is not paged and is otherwise the
                    // client's PageIndex plus one, so PageIndex 0 is sent as 1 and PageIndex 2 as
                    // 3; PageSize passes through unchanged.
                    int pageIndex = 0;
                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;

                    var facade = new EvaluacionKardexFacade();
                    // The count and the rows use the same Conditions, so TotalRows covers the
                    // whole filtered set and not just the returned page.
                    searchResult.TotalRows = facade.GetTotalRecords(SessionID, idBranch, request.Conditions);
                    searchResult.Rows = facade.Search(SessionID, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);                   
                }
                else
                {
                    // With no body, the count runs without conditions and the rows call asks for
                    // page 1 with 20 rows and no ordering.
                    var facade = new EvaluacionKardexFacade();
                    searchResult.TotalRows = facade.GetTotalRecords(SessionID, idBranch, null);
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
    }
}

/*
 * Serves a paged cobranza search and an update of a CobranzaFormatoInfo record, deriving directly
 * from BaseController rather than from a catalog or document base. The search fills a SearchResult
 * with a total count and one page of rows, taken from two separate facade calls that share the
 * same conditions.
 */
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using FensaLin.Custom.Credito;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.Custom.Zalteza.Credito
{
    [Route("api/custom/zalteza/credito/cobranza")]
    public class CobranzaController
        : BaseController
    {
        #region Public Methods

        [HttpPost]
        [Route("search-jobs")]
        public SearchResult SearchJobs(int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                SearchResult total = new SearchResult();
                if (request != null)
                {
                    // The page sent to the facade is PageIndex plus one for a paged request, so
                    // PageIndex 0 becomes 1 and PageIndex 2 becomes 3; an unpaged request sends 0.
                    int page = 0;
                    if (request.Paged)
                        page = request.PageIndex + 1;
                    CobranzaFacade ordenservicio = new CobranzaFacade();
                    // The count and the rows come from separate calls with the same conditions, so
                    // TotalRows can differ from the number of rows on this page.
                    total.TotalRows = ordenservicio.GetTotalRecorsJobs(SessionID, idBranch, request.Conditions);
                    total.Rows = ordenservicio.SearchJobs(SessionID, idBranch, request.Conditions, request.Order, page, request.PageSize);
                }
                else
                {
                    CobranzaFacade ordenservicio = new CobranzaFacade();
                    total.TotalRows = ordenservicio.GetTotalRecorsJobs(SessionID, idBranch, null);
                    // With no body, the search runs without conditions or order and asks for page
                    // 1 with 20 rows.
                    total.Rows = ordenservicio.SearchJobs(SessionID, idBranch, null, null, 1, 20);
                }
                return total;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda.", ex);
                // Null is returned only after HandleException has returned.
                return null;
            }
        }

        [HttpPost]
        [Route("update-cobranza-formato")]
        public bool UpdateCobranzaFormato([FromBody]CobranzaFormatoInfo info)
        {
            try
            {
                CobranzaFacade facade = new CobranzaFacade();
                // True is returned only when UpdateCobranza completes without an exception.
                facade.UpdateCobranza(SessionID, info);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            // Reached only when the update threw and HandleException returned.
            return false;
        }


        #endregion
    }
}

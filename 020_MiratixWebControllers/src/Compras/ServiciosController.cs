/*
 * Exposes services as a catalog under a fixed route and adds two actions: a paged search of the
 * services a supplier offers in a branch, and a cost calculation for one service, supplier and
 * company.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/servicios")]
    public class ServiciosController : CatalogController<ServicioFacade, ServicioService, ServicioInfo>
    {
        public ServiciosController() : base(new ServicioFacade())
        {
        }
        
        #region Actions

        /// <summary>
        /// Counts and fetches one page of a supplier's services with the same conditions, so
        /// TotalRows covers the full filtered set.
        /// </summary>
        [HttpPost]
        [Route("search-servicio-proveedor")]
        public SearchResult SearchServicioProveedor(int idProveedor, int idBranch, [FromBody]SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();

                // A paged request sends PageIndex + 1, so PageIndex 0 reaches the facade as 1; an
                // unpaged one sends 0 with its PageSize, and a null body requests page 1 of 20
                // rows with no conditions.
                if (request != null)
                {
                    int pageIndex = 0;

                    if (request.Paged)
                        pageIndex = request.PageIndex + 1;
                    
                    // Replaces the constructor's facade with a fresh instance before the two
                    // calls.
                    Facade = new ServicioFacade();
                    result.TotalRows = Facade.GetTotalRecordsServiciosProveedor(SessionID, idProveedor, idBranch, request.Conditions);
                    result.Rows = Facade.SearchServiciosProveedor(SessionID, idProveedor, idBranch, request.Conditions, request.Order, pageIndex, request.PageSize);
                }
                else
                {
                    Facade = new ServicioFacade();
                    result.TotalRows = Facade.GetTotalRecordsServiciosProveedor(SessionID, idProveedor, idBranch, null);
                    result.Rows = Facade.SearchServiciosProveedor(SessionID, idProveedor, idBranch, null, null, 1, 20);
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda de atículos.", ex);
                return null;
            }
        }

        /// <summary>
        /// Passes the gross cost from the query, as a decimal, to the facade and returns the
        /// CostoInfo it computes, or null after a failure.
        /// </summary>
        [HttpGet]
        [Route("costo-proveedor")]
        public CostoInfo CalcularCosto(int idServicio, int idProveedor, int idEmpresa, decimal costoBruto)
        {
            try
            {
                CostoInfo costo = Facade.CalcularCosto(SessionID, idServicio, idProveedor, idEmpresa, costoBruto);
                return costo;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        #endregion

    }
}

/*
 * Exposes the purchasing article catalog under api/compras/articulos. It inherits the generic
 * catalog endpoints from CatalogController and adds three queries. The supplier-scoped search
 * builds a SearchResult from two facade calls, a row count and a page of rows. Cost calculation
 * and tax-assignment loading pass their arguments and SessionID straight to the facade. Every
 * action catches exceptions, passes them to HandleException, and returns null if that call
 * returns.
 */
using Miratix.Business;
using Miratix.Business.Compras;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/articulos")]
    public class ArticulosController : CatalogController<ArticuloFacade, ArticuloService, ArticuloInfo>
    {
        public ArticulosController()
            : base(new ArticuloFacade())
        {
        }

        /// <summary>
        /// Both facade calls get the same supplier, branch and conditions, so the count and the
        /// rows come from one filter.
        /// </summary>
        [HttpPost]
        [Route("search-articulo-proveedor")]
        public SearchResult SearchArticuloProveedor(int idProveedor, int idBranch, [FromBody] SearchRequest request)
        {
            try
            {
                SearchResult result = new SearchResult();

                if (request != null)
                {
                    // This stays 0 for unpaged requests. For a paged request it is PageIndex plus
                    // one, so PageIndex 2 becomes record number 3.
                    Int32 recordNumber = 0;

                    if (request.Paged)
                        recordNumber = request.PageIndex + 1;

                    // A fresh ArticuloFacade replaces the inherited Facade instance before the two
                    // queries run against it.
                    Facade = new ArticuloFacade();

                    result.TotalRows = Facade.GetTotalRecordsArticulosProveedor(SessionID, idProveedor, idBranch, request.Conditions);
                    result.Rows = Facade.SearchArticulosProveedor(SessionID, idProveedor, idBranch, request.Conditions, request.Order, recordNumber, request.PageSize);
                }
                else
                {
                    // With no request body, no conditions or order are passed. The facade is
                    // called with record number 1 and page size 20.
                    Facade = new ArticuloFacade();

                    result.TotalRows = Facade.GetTotalRecordsArticulosProveedor(SessionID, idProveedor, idBranch, null);
                    result.Rows = Facade.SearchArticulosProveedor(SessionID, idProveedor, idBranch, null, null, 1, 20);
                }

                return result;
            }
            catch (Exception ex)
            {
                HandleException("Error al ejecutar la búsqueda de atículos.", ex);
                return null;
            }
        }

        [HttpGet]
        [Route("costo-proveedor")]
        public CostoInfo CalcularCosto(int idArticulo, int idUnidadMedida, int idProveedor, int idEmpresa)
        {
            try
            {
                // Article, unit of measure, supplier and company IDs go to the facade unchanged,
                // and its CostoInfo is returned as is.
                CostoInfo costo = Facade.CalcularCosto(SessionID, idArticulo, idUnidadMedida, idProveedor, idEmpresa);

                return costo;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("get-articulo-impuestos")]
        public List<ImpuestoAsignacionInfo> LoadImpuestos(int idArticulo)
        {
            try
            {
                Facade = new ArticuloFacade();
                return Facade.LoadImpuestos(SessionID, idArticulo);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}

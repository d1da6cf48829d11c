/*
 * Serves the HTTP endpoints for zonas de compra. They list zones per branch, search them, grant,
 * list and revoke user access, load cost restrictions, run a paged search and check access. Each
 * action forwards the caller's SessionID to the inherited Facade, except HasAccessZonaCompra,
 * which builds its own ZonaCompraFacade. Failures are handed to the inherited HandleException. If
 * that returns, the action returns whatever its result variable holds at that point: an empty
 * DataTable, null or false.
 */
using Miratix.Business.Compras;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.Compras
{
    [Route("api/compras/zonas-compra")]
    public class ZonasCompraController : CatalogController<ZonaCompraFacade, ZonaCompraService, ZonaCompraInfo>
    {
        public ZonasCompraController()
            : base(new ZonaCompraFacade())
        {
        }

        [HttpGet, Route("load-list")]
        public System.Data.DataTable LoadListByUser(int IdSucursal)
        {
            // Starts as an empty table, so the caller gets an empty DataTable rather than null
            // when LoadList throws and HandleException returns.
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt = Facade.LoadList(this.SessionID, IdSucursal);
            }
            catch(Exception ex)
            {
                this.HandleException(ex);
            }
            return dt;

        }

        [HttpPost, Route("add-user")]
        public void AddUser(int IdZonaCompra,[FromBody] List<UsuarioItem> usuarios)
        {
            try
            {
                // Adds users one facade call at a time, passing the user's ID before the zone ID.
                // If one call throws, the loop stops and later users are not added, while the
                // earlier calls have already run. A null body makes the foreach throw, and the
                // catch hands that on like any other failure.
                foreach(var item in usuarios)
                {
                    Facade.AddUser(this.SessionID, item.ID, IdZonaCompra);
                }
            }
            catch(Exception ex)
            {
                this.HandleException(ex);
            }
        }

        [HttpGet, Route("load-access-users-list")]
        public System.Data.DataTable LoadZonasCompraAccess(int IdZonaCompra)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt = Facade.LoadZonasCompraAccess(this.SessionID, IdZonaCompra);
            }
            catch(Exception ex)
            {
                this.HandleException(ex);
            }
            return dt;
        }


        [HttpPost, Route("remove-user")]
        public void RmoveUser(int IdZonaCompraAcceso)
        {
            try
            {
                // Removes by the id of the access record, not by a user and zone pair, unlike
                // AddUser, which takes user ids.
                Facade.RemoveUser(this.SessionID, IdZonaCompraAcceso);
            }
            catch(Exception ex)
            {
                this.HandleException(ex);
            }
        }
        
        [HttpGet, Route("search-zona-compra")]
        public System.Data.DataTable SearchZonaCompra(int idSucursal, int idUsuario, string keyword)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                // The facade takes the keyword before the user id, the reverse of this action's
                // parameter order.
                dt = Facade.SearchZonaCompra(this.SessionID, idSucursal, keyword, idUsuario);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            return dt;
        }

        [HttpGet, Route("load-resticciones-costos")]
        public System.Data.DataTable LoadRestriccionesCostos()
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                dt = Facade.LoadRestriccionesCostos(this.SessionID);
            }
            catch (Exception ex)
            {
                this.HandleException(ex);
            }
            return dt;
        }

        [HttpPost, Route("search2")]
        public SearchResult Search2(int idBranch, [FromBody] SearchRequest request)
        {
            SearchResult result;
            try
            {
                result = new SearchResult();
                if (request != null)
                {
                    // A paged request shifts PageIndex up by one before passing it on, so
                    // PageIndex 2 becomes index 3. An unpaged request sends 0 whatever PageIndex
                    // holds.
                    int index = 0;
                    if (request.Paged)
                        index = request.PageIndex + 1;

                    // The total and the page of rows come from two separate facade calls that use
                    // the same branch and conditions.
                    result.TotalRows = this.Facade.GetTotalRecords2(this.SessionID, idBranch, request.Conditions);
                    result.Rows = this.Facade.Search2(this.SessionID, idBranch, request.Conditions, request.Order, index, request.PageSize);
                }
                else
                {
                    // With no request body, no conditions or order are applied, and index 1 with a
                    // page size of 20 is requested.
                    result.TotalRows = this.Facade.GetTotalRecords2(this.SessionID, idBranch, null);
                    result.Rows = this.Facade.Search2(this.SessionID, idBranch, null, null, 1, 20);
                }
            }
            catch (Exception e)
            {
                this.HandleException("Error al ejecutar la búsqueda.", e);
                // Discards any partly filled result, so the caller receives null rather than a
                // count without rows.
                result = null;
            }
            return result;
        }

        [HttpGet, Route("has-access")]
        public bool HasAccessZonaCompra(int idUsuario, int idZonaCompra)
        {
            try
            {
                // Uses a fresh ZonaCompraFacade instead of the inherited Facade.
                ZonaCompraFacade fac = new ZonaCompraFacade();
                return fac.HasAccessZonaCompra(this.SessionID, idUsuario, idZonaCompra);
            }
            catch(Exception ex)
            {
                this.HandleException("Error al verificar el acceso del usuario a la zona de compra.", ex);
            }
            // Reached only when the facade call throws and HandleException returns, so a failed
            // check reads as no access.
            return false;
        }
    }
}

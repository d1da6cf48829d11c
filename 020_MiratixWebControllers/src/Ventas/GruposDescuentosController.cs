/*
 * Exposes HTTP endpoints under api/ventas/gruposdescuentos for discount groups, in addition to the
 * catalog actions inherited from CatalogController. Each action passes its query or body values,
 * together with the caller's SessionID, to the GrupoDescuentoFacade given to the base constructor.
 * The article, service and client searches each fill a SearchResult with two facade calls: one for
 * the rows and one for the total count under the same conditions. Every action catches exceptions,
 * passes them to HandleException and then returns a fallback value: an empty table, null or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Ventas;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/gruposdescuentos")]
    public class GruposDescuentosController : CatalogController<GrupoDescuentoFacade, GrupoDescuentoService, GrupoDescuentoInfo>
    {
        /// <summary>
        /// The facade created here becomes the inherited Facade used by every action below.
        /// </summary>
        public GruposDescuentosController() : base(new GrupoDescuentoFacade()) { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            // Starts as an empty table so that, if HandleException returns instead of throwing,
            // the caller gets zero rows rather than null.
            var dataTable = new DataTable();

            try
            {
                dataTable = Facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los grupos de descuentos.", ex);

            }

            return dataTable;
        }

        [HttpPost]
        [Route("articulos")]
        public SearchResult LoadArticulos(int idGrupoDescuentos, int idSucursal, [FromBody] SearchRequest request)
        {
            try
            {
                var searchResult = new SearchResult();

                // Rows and TotalRows come from two separate facade calls. The count receives only
                // request.Conditions and none of the other request fields.
                if (request != null)
                {
                    searchResult.Rows =
                        Facade.LoadArticulos(SessionID, idGrupoDescuentos, idSucursal, request);
                    searchResult.TotalRows =
                        Facade.GetTotalArticulos(SessionID, idGrupoDescuentos, idSucursal, request.Conditions);
                }
                else
                {
                    // A missing body is replaced by a new default SearchRequest for the rows and
                    // by null conditions for the count.
                    searchResult.Rows =
                        Facade.LoadArticulos(SessionID, idGrupoDescuentos, idSucursal, new SearchRequest());
                    searchResult.TotalRows =
                        Facade.GetTotalArticulos(SessionID, idGrupoDescuentos, idSucursal, null);
                }

                return searchResult;
            }
            catch (Exception exception)
            {
                // On failure the response body is null, which callers must tell apart from an
                // empty SearchResult.
                HandleException(exception);
                return null;
            }
        }

        /// <summary>
        /// Returns true once the facade call completes and false after any exception, so false does
        /// not say which kind of failure occurred.
        /// </summary>
        [HttpPost]
        [Route("update-articulo")]
        public bool UpdateArticulo(int idGrupoDescuentos, [FromBody] ArticuloGrupoDescuentos articulo)
        {
            try
            {
                Facade.UpdateArticulo(SessionID, idGrupoDescuentos, articulo);

                return true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return false;
            }
        }

        /// <summary>
        /// Follows the same two-call pattern and null-body handling as LoadArticulos, using the
        /// service methods of the facade.
        /// </summary>
        [HttpPost]
        [Route("servicios")]
        public SearchResult LoadServicios(int idGrupoDescuentos, int idSucursal, [FromBody] SearchRequest request)
        {
            try
            {
                var searchResult = new SearchResult();

                if (request != null)
                {
                    searchResult.Rows =
                        Facade.LoadServicios(SessionID, idGrupoDescuentos, idSucursal, request);
                    searchResult.TotalRows =
                        Facade.GetTotalServicios(SessionID, idGrupoDescuentos, idSucursal, request.Conditions);
                }
                else
                {
                    searchResult.Rows =
                        Facade.LoadServicios(SessionID, idGrupoDescuentos, idSucursal, new SearchRequest());
                    searchResult.TotalRows =
                        Facade.GetTotalServicios(SessionID, idGrupoDescuentos, idSucursal, null);
                }

                return searchResult;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }

        [HttpPost]
        [Route("update-servicio")]
        public bool UpdateServicio(int idGrupoDescuentos, [FromBody] ServicioGrupoDescuentos servicio)
        {
            try
            {
                Facade.UpdateServicio(SessionID, idGrupoDescuentos, servicio);
                return true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return false;
            }
        }

        /// <summary>
        /// Unlike the article and service searches, a missing body passes null straight to
        /// LoadClientes as well as to GetTotalClientes.
        /// </summary>
        [HttpPost]
        [Route("clientes")]
        public SearchResult GetClientes(int idGrupoDescuentos, int idEmpresa, int idUsuario, [FromBody] SearchRequest request)
        {
            try
            {
                var searchResult = new SearchResult();

                if (request != null)
                {
                    searchResult.Rows =
                        Facade.LoadClientes(SessionID, idGrupoDescuentos, idEmpresa, idUsuario, request);
                    searchResult.TotalRows =
                        Facade.GetTotalClientes(SessionID, idGrupoDescuentos, idEmpresa, idUsuario, request.Conditions);
                }
                else
                {
                    searchResult.Rows =
                        Facade.LoadClientes(SessionID, idGrupoDescuentos, idEmpresa, idUsuario, null);
                    searchResult.TotalRows =
                        Facade.GetTotalClientes(SessionID, idGrupoDescuentos, idEmpresa, idUsuario, null);
                }

                return searchResult;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }

        [HttpPost]
        [Route("add-clientes")]
        public void AddClientes(int idGrupoDescuentos, [FromBody] List<ClienteItem> clientes)
        {
            try
            {
                // Clients are added one at a time in list order. If a call throws, the remaining
                // clients are skipped, and those already sent are not undone here. A null body
                // throws inside the try and reaches HandleException.
                clientes.ForEach(cliente =>
                {
                    Facade.AddCliente(SessionID, idGrupoDescuentos, cliente.ID);
                });
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }
    }
}

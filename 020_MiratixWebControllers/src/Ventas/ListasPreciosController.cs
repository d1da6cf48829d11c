/*
 * Exposes HTTP endpoints under api/ventas/listas-precios for price lists, alongside the catalog
 * actions inherited from CatalogController. Each action forwards its arguments and the caller's
 * SessionID to a ListaPreciosFacade and reports failures through HandleException. The client,
 * article and service searches each build a SearchResult from a row query and a separate count
 * query. The update actions return true or false, and AddClientes sends its clients one by one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Ventas;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/listas-precios")]
    public class ListasPreciosController : CatalogController<ListaPreciosFacade, ListaPreciosService, ListaPreciosInfo>
    {
        /// <summary>
        /// The facade passed to the base becomes the inherited Facade that all actions except
        /// LoadList call.
        /// </summary>
        public ListasPreciosController() : base(new ListaPreciosFacade()) { }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idSucursal)
        {
            // The empty table is what the caller receives if the facade throws and HandleException
            // returns normally.
            var dataTable = new DataTable();

            try
            {
                // This creates a separate ListaPreciosFacade instead of using the inherited
                // Facade. Both are the same type.
                var facade = new ListaPreciosFacade();
                dataTable = facade.LoadList(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar las Listas de Precios.", ex);

            }

            return dataTable;
        }

        [HttpPost]
        [Route("clientes")]
        public SearchResult GetClientes(int idListaPrecios, int idEmpresa, int idUsuario, [FromBody] SearchRequest request)
        {
            try
            {
                var searchResult = new SearchResult();

                // Rows and TotalRows are fetched by two separate calls, and the count receives
                // only the request's Conditions.
                if (request != null)
                {
                    searchResult.Rows =
                        Facade.LoadClientes(SessionID, idListaPrecios, idEmpresa, idUsuario, request);
                    searchResult.TotalRows =
                        Facade.GetTotalClientes(SessionID, idListaPrecios, idEmpresa, idUsuario, request.Conditions);
                }
                else
                {
                    // With no body, null is passed as the request to LoadClientes and as the
                    // conditions to GetTotalClientes.
                    searchResult.Rows =
                        Facade.LoadClientes(SessionID, idListaPrecios, idEmpresa, idUsuario, null);
                    searchResult.TotalRows =
                        Facade.GetTotalClientes(SessionID, idListaPrecios, idEmpresa, idUsuario, null);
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
        public void AddClientes(int idListaPrecios, [FromBody] List<ClienteItem> clientes)
        {
            try
            {
                // Each client is added by its ID in list order. The first exception stops the
                // loop, and clients already added by earlier calls are not undone here.
                clientes.ForEach(cliente =>
                {
                    Facade.AddCliente(SessionID, idListaPrecios, cliente.ID);
                });
            }
            catch (Exception exception)
            {
                HandleException(exception);
            }
        }

        [HttpPost]
        [Route("articulos")]
        public SearchResult LoadArticulos(int idListaPrecios, int idSucursal, [FromBody] SearchRequest request)
        {
            try
            {
                var searchResult = new SearchResult();

                // The article search uses the same two calls as the client search, but a missing
                // body is handled differently.
                if (request != null)
                {
                    searchResult.Rows =
                        Facade.LoadArticulos(SessionID, idListaPrecios, idSucursal, request);
                    searchResult.TotalRows =
                        Facade.GetTotalArticulos(SessionID, idListaPrecios, idSucursal, request.Conditions);
                }
                else
                {
                    // A missing body becomes a new default SearchRequest for the rows, while the
                    // count still receives null conditions.
                    searchResult.Rows =
                        Facade.LoadArticulos(SessionID, idListaPrecios, idSucursal, new SearchRequest());
                    searchResult.TotalRows =
                        Facade.GetTotalArticulos(SessionID, idListaPrecios, idSucursal, null);
                }

                return searchResult;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }

        /// <summary>
        /// The result is true once UpdateArticulo completes without throwing and false after any
        /// caught exception.
        /// </summary>
        [HttpPost]
        [Route("update-articulo")]
        public bool UpdateArticulo(int idListaPrecios, [FromBody] ArticuloListaPrecios articulo)
        {
            try
            {
                Facade.UpdateArticulo(SessionID, idListaPrecios, articulo);

                return true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return false;
            }
        }

        /// <summary>
        /// The service search follows the same pattern and null-body handling as LoadArticulos,
        /// using the service methods of the facade.
        /// </summary>
        [HttpPost]
        [Route("servicios")]
        public SearchResult LoadServicios(int idListaPrecios, int idSucursal, [FromBody] SearchRequest request)
        {
            try
            {
                var searchResult = new SearchResult();

                if (request != null)
                {
                    searchResult.Rows =
                        Facade.LoadServicios(SessionID, idListaPrecios, idSucursal, request);
                    searchResult.TotalRows =
                        Facade.GetTotalServicios(SessionID, idListaPrecios, idSucursal, request.Conditions);
                }
                else
                {
                    searchResult.Rows =
                        Facade.LoadServicios(SessionID, idListaPrecios, idSucursal, new SearchRequest());
                    searchResult.TotalRows =
                        Facade.GetTotalServicios(SessionID, idListaPrecios, idSucursal, null);
                }

                return searchResult;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
        }

        /// <summary>
        /// The result is true once UpdateServicio completes and false after any caught exception.
        /// </summary>
        [HttpPost]
        [Route("update-servicio")]
        public bool UpdateServicio(int idListaPrecios, [FromBody] ServicioListaPrecios servicio)
        {
            try
            {
                Facade.UpdateServicio(SessionID, idListaPrecios, servicio);
                return true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return false;
            }
        }
    }
}

/*
 * Exposes HTTP endpoints under api/inventario/almacenes, each of which forwards query or body
 * values and the inherited SessionID to an AlmacenFacade method and returns that result unchanged.
 * Most actions use the Facade handed to the base CatalogController in the constructor, while
 * LoadUserList, UpdateStockbyArt and LoadAlmacenProvisiones build their own AlmacenFacade. Every
 * action wraps its call in try/catch and passes failures to the inherited HandleException, some
 * with a Spanish message. If that call returns, reads give back either a freshly built empty
 * DataTable or null, depending on how the result was initialized. Batch endpoints loop over the
 * posted list with one facade call per item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Business.Inventario;
using Microsoft.AspNetCore.Mvc;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Inventario
{
    [Route("api/inventario/almacenes")]
    public class AlmacenesController : CatalogController<AlmacenFacade, AlmacenService, AlmacenInfo>
    {

        /// <summary>
        /// The AlmacenFacade passed to the base becomes the inherited Facade property that most
        /// actions below call.
        /// </summary>
        public AlmacenesController()
            : base(new AlmacenFacade())
        {
        }

        [HttpGet]
        [Route("load-access-users-list")]
        public DataTable LoadUserList(int idAlmacen)
        {
            // Starts as an empty table, so the caller gets a non-null DataTable with no rows if
            // the facade call fails and HandleException returns instead of throwing.
            DataTable dt = new DataTable();
            try
            {
                // Uses a local AlmacenFacade instead of the inherited Facade.
                var fcd = new AlmacenFacade();
                dt = fcd.LoadAlmacenAccess(SessionID, idAlmacen);

            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los usuarios por almacén.", ex);
            }

            return dt;
        }

        [HttpDelete]
        [Route("remove-member")]
        public void RemoveMember(int idAlmacen, int idUsuario)
        {
            try
            {
                // Removes a single idUsuario from idAlmacen, with both ids taken from the query
                // string of the DELETE request.
                Facade.RemoveUser(SessionID, idAlmacen, idUsuario);
            }
            catch (Exception ex)
            {
                HandleException("Error al quitar el usuario del almacén.", ex);
            }
        }

        [HttpPost]
        [Route("add-members")]
        public void AddMembers(int idAlmacen, [FromBody] List<AlmacenUsuarioItem> usuarios)
        {
            try
            {
                // Makes one AddUser call per posted item, in list order, with that item's ID,
                // Entrada and Salida. An empty list makes no calls. A missing body leaves usuarios
                // null, so ForEach throws inside the try. A failure part-way stops the loop, and
                // items before it have already been passed to the facade.
                usuarios.ForEach(user =>
                {
                    Facade.AddUser(SessionID, idAlmacen, user.ID, user.Entrada, user.Salida);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }


        [HttpPost]
        [Route("update-members")]
        public void UpdateMembers(int idAlmacen, [FromBody]List<AlmacenUsuarioItem> usuarios)
        {
            try
            {
                // Uses the same per-item loop as AddMembers but goes through UpdateUser, so the
                // same rules hold: list order, a stop at the first failure, and a null body caught
                // as an exception.
                usuarios.ForEach(user =>
                {
                    Facade.UpdateUser(SessionID, idAlmacen, user.ID, user.Entrada, user.Salida);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idArea)
        {
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.LoadList(SessionID, idArea);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return dt;
        }

        /// <summary>
        /// This second LoadList overload is kept apart from load-list by its own route. Unlike that
        /// overload, it returns null rather than an empty table when HandleException returns.
        /// </summary>
        [HttpGet]
        [Route("load-list-by-user")]
        public DataTable LoadList(int idArea, int idUsuario)
        {
            try
            {
                DataTable dt = Facade.LoadAlmacenesByUsuario(SessionID, idArea, idUsuario);
                return dt;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("load-clasificaciones-articulos")]
        public DataTable ClasificacionesList()
        {
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.ClasificacionesList(SessionID);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return dt;
        }
        [HttpGet]
        [Route("load-clasificaciones-permitidas")]
        public List<Miratix.Kernel.General.ClasificacionValor> ClasificacionesPermitidas(int idAlmacen)
        {
            try
            {
                List<Miratix.Kernel.General.ClasificacionValor> clasificaciones = Facade.LoadClasificacionesPermitidas(SessionID, idAlmacen);
                return clasificaciones;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("update-clasificaciones-articulos")]
        public void AddClasificacionesArticulos(int idAlmacen, [FromBody]List<ClasificacionesArticulosItem> clasificacionesArticulos)
        {
            try
            {
                // Only items whose Selected flag is true reach AgregarClasificacionPermitida, and
                // unselected items cause no call here; removal goes through
                // remove-clasificaciones-articulos instead. For example, three posted items with
                // two selected give exactly two calls.
                clasificacionesArticulos.FindAll(c => c.Selected).ForEach(clasificacion =>
                {
                    Facade.AgregarClasificacionPermitida(SessionID, idAlmacen, clasificacion.IdClasificacion);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpDelete]
        [Route("remove-clasificaciones-articulos")]
        public void RemoveClasificacionesArticulos(int idAlmacen, int idClasificacion)
        {
            try
            {
                // Removes one classification id per request, unlike the batch add above.
                Facade.QuitarClasificacionPermitida(SessionID, idAlmacen, idClasificacion);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("load-existencias")]
        public DataTable Existencia(int idAlmacen)
        {
            DataTable dt = new DataTable();
            try
            {
                dt = Facade.Existencia(SessionID, idAlmacen);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return dt;
        }

        [HttpGet]
        [Route("load-existencias-by-article")]
        public DataTable ExistenciaArticulo(int idArticuloStock, int idSucursal)
        {
            DataTable dt = new DataTable();
            try
            {
                // This lookup is keyed by idArticuloStock and idSucursal rather than by an
                // idAlmacen.
                dt = Facade.ExistenciaArticulo(SessionID, idArticuloStock, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }

            return dt;
        }
        [HttpGet]
        [Route("stock")]
        public StockItem LoadStock(int idAlmacen, int idArticuloStock)
        {
            try
            {
                var st = Facade.LoadStock(SessionID, idAlmacen, idArticuloStock);
                return st;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("stock-almacen")]
        public List<StockItem> LoadStockAlmacen(int idAlmacen)
        {
            try
            {
                List<StockItem> st = Facade.LoadStockAlmacen(SessionID, idAlmacen);
                return st;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("stock-articulo")]
        public List<StockItem> LoadStockArticulo(int idArticulo, int idSucursal)
        {
            List<StockItem> dt = null;
            try
            {
                dt = Facade.LoadStockArticulo(SessionID, idArticulo, idSucursal);
                return dt;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpPost]
        [Route("update-stock")]
        public void UpdateStock(int idAlmacen, [FromBody]StockItem Stock)
        {
            try
            {
                // A null or empty MetodoValuacion is replaced by "N" before saving, but a value
                // made only of spaces passes through unchanged. The body object is modified in
                // place. A missing body makes this line throw inside the try.
                if (Stock.MetodoValuacion == null || Stock.MetodoValuacion == string.Empty)
                    Stock.MetodoValuacion = "N";
                // idAlmacen comes from the query string and the article id from
                // Stock.IdArticuloStock in the body. UpdateStockbyArt makes the same call with
                // these sources swapped.
                Facade.UpdateStock(SessionID, Stock.IdArticuloStock, idAlmacen, Stock.StockMaximo, Stock.StockMinimo, Stock.PuntoReorden, Stock.Reserva, Stock.ManejaSeries, Stock.ManejaCaducidad, Stock.ManejaLotes, Stock.MetodoValuacion, Stock.IdUbicacion, Stock.IdTipoInventario);

            }

            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpPost]
        [Route("update-stock-by-article")]
        public void UpdateStockbyArt(int idArticulo, [FromBody]StockItem Stock)
        {
            try
            {
                // This local named Facade hides the inherited property, so the update below runs
                // on a fresh AlmacenFacade.
                AlmacenFacade Facade = new AlmacenFacade();

                if (Stock.MetodoValuacion == null || Stock.MetodoValuacion == string.Empty)
                    Stock.MetodoValuacion = "N";
                // Makes the same facade call as UpdateStock, but the article id is idArticulo from
                // the query string and the store id is Stock.IdAlmacen from the body.
                Facade.UpdateStock(SessionID, idArticulo, Stock.IdAlmacen, Stock.StockMaximo, Stock.StockMinimo, Stock.PuntoReorden, Stock.Reserva, Stock.ManejaSeries, Stock.ManejaCaducidad, Stock.ManejaLotes, Stock.MetodoValuacion, Stock.IdUbicacion, Stock.IdTipoInventario);

            }

            catch (Exception ex)
            {
                HandleException(ex);
            }
        }

        [HttpGet]
        [Route("load-almacenes-provisiones")]
        public DataTable LoadAlmacenProvisiones(int idAlmacen)
        {
            DataTable dt = new DataTable();
            try
            {
                var fcd = new AlmacenFacade();
                dt = fcd.LoadAlmacenProvisiones(SessionID, idAlmacen);

            }
            catch (Exception ex)
            {
                HandleException("Error al cargar los almacén para provisión.", ex);
            }

            return dt;
        }

        [HttpDelete]
        [Route("remove-almacen-provision")]
        public void RemoveAlmacenProvision(int idAlmacen, int idAlmacenProvision)
        {
            try
            {
                Facade.RemoveAlmacenProvision(SessionID, idAlmacen, idAlmacenProvision);
            }
            catch (Exception ex)
            {
                HandleException("Error al quitar el almacén de provisión.", ex);
            }
        }

        [HttpPost]
        [Route("add-almacen-provision")]
        public void AddAlmacenProvision(int idAlmacen, [FromBody] List<AlmacenProvisionItem> almacenes)
        {
            try
            {
                // Adds each posted item's ID as a provision entry for idAlmacen, in list order,
                // with the same stop-on-first-failure and null-body behaviour as AddMembers.
                almacenes.ForEach(almacen =>
                {
                    Facade.AddAlmacenProvision(SessionID, idAlmacen, almacen.ID);
                });
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
        }
    }
}

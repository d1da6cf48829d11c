/*
 * Serves article-stock queries and edits through the session-checked facade pattern. Each method
 * validates the session, opens a connection through DataServices, builds an ArticuloStockService
 * on it, makes one call and closes the connection in finally. The standard-cost and photo writes
 * begin their transaction through DataServices.BeginTransaction. Their inner catch rolls back and
 * rethrows, so HandlException runs only from the outer catch. Several methods keep the service in
 * a local variable instead of the inherited Service member. Readers return null or an empty table
 * after a handled failure, depending on their starting value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Catalog facade for ArticuloStockInfo. It adds lot, serial, photo, standard-cost, lookup and
    /// search operations to the inherited catalog ones.
    /// </summary>
    public class ArticuloStockFacade : CatalogFacade<ArticuloStockInfo, ArticuloStockService>
    {
        public ArticuloStockFacade()
            : base(new ArticuloStockService())
        { }

        /// <summary>
        /// Returns LoteInfo entries for one article in one warehouse, or null after a handled
        /// failure. No transaction is opened.
        /// </summary>
        public List<LoteInfo> ExistenciasPorLote(Guid sessionID, int idArticuloStock, int idAlmacen)
        {
            ValidateSession(sessionID);
            List<LoteInfo> items = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloStockService(sessionID, Connection);
                items = Service.ExistenciasPorLote(idArticuloStock, idAlmacen);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }

        /// <summary>
        /// Uses the same selection as ExistenciasPorLote but returns SerieInfo items, also null
        /// after a handled failure.
        /// </summary>
        public List<SerieInfo> ExistenciasPorSerie(Guid sessionID, int idArticuloStock, int idAlmacen)
        {
            ValidateSession(sessionID);
            List<SerieInfo> items = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloStockService(sessionID, Connection);
                items = Service.ExistenciasPorSerie(idArticuloStock, idAlmacen);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }

        /// <summary>
        /// Looks up one serial number of an article in a warehouse. The numeroSerie string is
        /// forwarded as given, and null is returned after a handled failure.
        /// </summary>
        public SerieInfo GetSerieInfo(Guid sessionID, int idArticuloStock, int idAlmacen, string numeroSerie)
        {
            ValidateSession(sessionID);
            SerieInfo serieInfo = null;
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new ArticuloStockService(sessionID, Connection);
                serieInfo = service.GetSerieInfo(idArticuloStock, idAlmacen, numeroSerie);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return serieInfo;
        }

        /// <summary>
        /// Reads by article and sucursal into a table that starts empty, so a handled failure
        /// returns zero rows.
        /// </summary>
        public DataTable LoadExistencias(Guid sessionID, int idArticuloStock, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable items = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloStockService(sessionID, Connection);
                items = Service.LoadExistencias(idArticuloStock, idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }
        /// <summary>
        /// Takes the same parameters as LoadExistencias but calls the service's LoadStockInfo. It
        /// uses the same empty-table default.
        /// </summary>
        public DataTable LoadStockInfo(Guid sessionID, int idArticuloStock, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable items = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloStockService(sessionID, Connection);
                items = Service.LoadStockInfo(idArticuloStock, idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }
        /// <summary>
        /// Lists articles for one classification ID and returns an empty table after a handled
        /// failure.
        /// </summary>
        public DataTable LoadListByClasificacion(Guid sessionID, int idClasificacion)
        {
            ValidateSession(sessionID);
            DataTable items = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloStockService(sessionID, Connection);
                items = Service.LoadListByClasificacion(idClasificacion);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }

        /// <summary>
        /// Passes the raw JSON string to the service, which builds the FotografiaArticuloStock. The
        /// facade neither parses nor checks the string, and it opens no transaction.
        /// </summary>
        public FotografiaArticuloStock CrearFotografia(Guid sessionID, string json)
        {
            ValidateSession(sessionID);
            FotografiaArticuloStock result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new ArticuloStockService(sessionID, Connection);
                result = service.CrearFotografia(json);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        /// <summary>
        /// Loads the photo list of one article through a local service, or null after a handled
        /// failure.
        /// </summary>
        public List<ArticuloFotografia> CargarFotografias(Guid sessionID, int idArticuloStock)
        {
            ValidateSession(sessionID);
            List<ArticuloFotografia> lista = null;
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new ArticuloStockService(sessionID, Connection);
                lista = service.CargarFotografias(idArticuloStock);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }

        /// <summary>
        /// Reads the standard-cost items of one sucursal, or null after a handled failure.
        /// </summary>
        public List<ArticuloCostoEstandar> CostoEstandarList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            List<ArticuloCostoEstandar> items = null;
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new ArticuloStockService(sessionID, Connection);
                items = service.CostoEstandarList(idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }

        /// <summary>
        /// Applies the whole list in one transaction. Commit runs only after the service returns
        /// for the full list, so a failure partway rolls back whatever the service had written
        /// through that transaction.
        /// </summary>
        public void UpdateCostoEstandar(Guid sessionID, List<ArticuloCostoEstandar> articulosCostoEstandar)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    var service = new ArticuloStockService(sessionID, Connection, Transaction);
                    service.UpdateCostoEstandar(articulosCostoEstandar);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolling back and rethrowing sends the exception to the outer catch.
                    // HandlException therefore runs once, after the transaction is undone.
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Adds a photo to an article inside a transaction, using the same rollback-and-rethrow
        /// handling as UpdateCostoEstandar.
        /// </summary>
        public void AgregarFotografia(Guid sessionID, int idArticuloStock, ArticuloFotografia foto)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    var service = new ArticuloStockService(sessionID, Connection, Transaction);
                    service.AgregarFotografia(idArticuloStock, foto);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Identifies the photo by the file Guid idArchivo together with the article ID, and
        /// deletes it inside a transaction.
        /// </summary>
        public void EliminarFotografia(Guid sessionID, int idArticuloStock, Guid idArchivo)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    var service = new ArticuloStockService(sessionID, Connection, Transaction);
                    service.EliminarFotografia(idArticuloStock, idArchivo);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Finds a stock item by code within a sucursal. It starts from a new StockItem, so a
        /// handled failure returns that unfilled object rather than null.
        /// </summary>
        public StockItem GetArticuloStock(Guid sessionID, int idSucursal, string codigo)
        {
            ValidateSession(sessionID);
            var lista = new StockItem();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ArticuloStockService(sessionID, Connection);
                lista = Service.GetArticuloStock(idSucursal, codigo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }
        /// <summary>
        /// The service takes the keyword before the branch ID, so the facade reorders its
        /// arguments. Keep that order when either signature changes.
        /// </summary>
        public List<ArticuloStockItem> BuscarArticuloStock(Guid sessionID, int idUsuario, int idBranch, string keyWord)
        {
            ValidateSession(sessionID);
            List<ArticuloStockItem> lista = null;
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new ArticuloStockService(sessionID, Connection);
                lista = service.BuscarArticuloStock(idUsuario, keyWord, idBranch);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return lista;
        }
    }
}

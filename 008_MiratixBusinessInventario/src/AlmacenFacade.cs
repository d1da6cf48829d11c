/*
 * Exposes warehouse operations behind a session check. Each public method validates the session,
 * opens a connection through DataServices, binds an AlmacenService to that connection, makes one
 * call on it and closes the connection in a finally block. Methods that change data also begin a
 * transaction and pass it to the service. They commit only after the service returns and roll back
 * from the inner catch. The inherited Connection, Transaction and Service members are reassigned
 * on every call, so they hold state only within one call. After a handled failure, each method
 * returns the value its result variable started with.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Binds the generic catalog facade to AlmacenInfo records and AlmacenService. The catalog
    /// operations come from the base class; the members here add user access, stock, classification
    /// and provision operations for each warehouse.
    /// </summary>
    public class AlmacenFacade : CatalogFacade<AlmacenInfo, AlmacenService>
    {
        /// <summary>
        /// The base receives a service built with no session or connection. Most methods below
        /// replace the Service member with one bound to their own session and connection.
        /// </summary>
        public AlmacenFacade()
            : base(new AlmacenService())
        { }

        /// <summary>
        /// Grants a user access to a warehouse and forwards the entrada and salida flags unchanged.
        /// The session check runs before the connection opens, so a rejected session never reaches
        /// the database.
        /// </summary>
        public void AddUser(Guid sessionID, int idAlmacen, int idUsuario, bool entrada, bool salida)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // The service is built after the transaction begins so that its writes go
                    // through it. Commit is reached only if Service.AddUser returns without
                    // throwing.
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.AddUser(idAlmacen, idUsuario, entrada, salida);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The inner catch covers failures after the connection opened, where there is
                    // a transaction to undo. The outer catch covers a failure of OpenConnection
                    // itself. Here HandlException runs before Rollback.
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Runs after success and after every handled failure, so the connection is closed
                // on every path that reaches this block.
                DataServices.CloseConnection(Connection);
            }
        }
        /// <summary>
        /// Changes the entrada and salida flags of a user's access to a warehouse. It uses the same
        /// open, begin, delegate and commit sequence as AddUser, with rollback from the inner
        /// catch.
        /// </summary>
        public void UpdateUser(Guid sessionID, int idAlmacen, int idUsuario, bool entrada, bool salida)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.UpdateUser(idAlmacen, idUsuario, entrada, salida);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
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
        /// Revokes a user's access to a warehouse using only the two IDs. The change commits or
        /// rolls back as one transaction.
        /// </summary>
        public void RemoveUser(Guid sessionID, int idAlmacen, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.RemoveUser(idAlmacen, idUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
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
        /// Returns the access rows of one warehouse. The table starts empty, so if HandlException
        /// returns normally the caller gets zero rows rather than null. No transaction is opened
        /// because the call only reads.
        /// </summary>
        public DataTable LoadAlmacenAccess(Guid sessionID, int idAlmacen)
        {
            ValidateSession(sessionID); DataTable accessList = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                accessList = Service.LoadAlmacenAccess(idAlmacen);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return accessList;
        }

        /// <summary>
        /// Returns the service's Existencia table for one warehouse, with the same empty-table
        /// default as LoadAlmacenAccess.
        /// </summary>
        public DataTable Existencia(Guid sessionID, int idAlmacen)
        {
            ValidateSession(sessionID);
            DataTable exist = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                exist = Service.Existencia(idAlmacen);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return exist;
        }

        /// <summary>
        /// Keyed by article stock ID and sucursal ID instead of a warehouse ID. Returns an empty
        /// table after a handled failure.
        /// </summary>
        public DataTable ExistenciaArticulo(Guid sessionID, int idArticuloStock, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable exist = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                exist = Service.ExistenciaArticulo(idArticuloStock, idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return exist;
        }

        /// <summary>
        /// Loads one StockItem for an article in a warehouse, or null after a handled failure. It
        /// keeps the service in a local variable, so the inherited Service member keeps what an
        /// earlier call stored.
        /// </summary>
        public StockItem LoadStock(Guid sessionID, int idAlmacen, int idArticuloStock)
        {
            ValidateSession(sessionID);
            StockItem stock = null;
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new AlmacenService(sessionID, Connection);
                stock = service.LoadStock(idAlmacen, idArticuloStock);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return stock;
        }

        /// <summary>
        /// Lists the StockItem entries of one warehouse. Unlike the DataTable readers it starts
        /// from null, so callers must allow for a null list after a handled failure.
        /// </summary>
        public List<StockItem> LoadStockAlmacen(Guid sessionID, int idAlmacen)
        {
            ValidateSession(sessionID);
            List<StockItem> stockItems = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                stockItems = Service.LoadStockAlmacen(idAlmacen);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return stockItems;
        }
        /// <summary>
        /// Returns the same kind of list as LoadStockAlmacen but selects by article and sucursal.
        /// It also returns null after a handled failure.
        /// </summary>
        public List<StockItem> LoadStockArticulo(Guid sessionID, int idArticuloStock, int idSucursal)
        {
            ValidateSession(sessionID);
            List<StockItem> stockItems = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                stockItems = Service.LoadStockArticulo(idArticuloStock, idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return stockItems;
        }
        /// <summary>
        /// Writes the stock settings of one article in one warehouse: max, min, reorder point,
        /// reserve, the series, expiry and lot flags, the valuation method string, and the location
        /// and inventory-type IDs. The facade forwards all of them unchanged inside one
        /// transaction.
        /// </summary>
        public void UpdateStock(Guid sessionID, int idArticuloStock, int idAlmacen, decimal stockMax, decimal stockMin, decimal puntoReorden, decimal reserva, bool manejaSeries, bool manejaCaducidad, bool manejaLotes, string metodoValuacion, int idUbicacion, int idTipoInventario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.UpdateStock(idArticuloStock, idAlmacen, stockMax, stockMin, puntoReorden, reserva, manejaSeries, manejaCaducidad, manejaLotes, metodoValuacion, idUbicacion, idTipoInventario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // This method rolls back before HandlException, the reverse of the other write
                    // methods here. The transaction is therefore undone before the handler runs.
                    Transaction.Rollback();
                    HandlException(ex);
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
        /// Reads the inventory types table and needs only the session. It returns an empty table
        /// after a handled failure.
        /// </summary>
        public DataTable InventarioTipos(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable tipos = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                tipos = Service.InventarioTipos();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return tipos;
        }
        /// <summary>
        /// Deletes the inventory entry identified by article stock ID and warehouse ID inside a
        /// transaction that commits only if the service returns.
        /// </summary>
        public void DeleteInventario(Guid sessionID, int idArticuloStock, int idAlmacen)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.DeleteInventario(idArticuloStock, idAlmacen);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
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
        /// Reads the full classification table with no warehouse filter.
        /// LoadClasificacionesPermitidas returns only the ones linked to one warehouse.
        /// </summary>
        public DataTable ClasificacionesList(Guid sessionID)
        {
            ValidateSession(sessionID);
            DataTable dataTable = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                dataTable = Service.ClasificacionesList();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }

        /// <summary>
        /// Returns the ClasificacionValor items permitted for a warehouse, or null after a handled
        /// failure. AgregarClasificacionPermitida and QuitarClasificacionPermitida change the set
        /// this reads.
        /// </summary>
        public List<Kernel.General.ClasificacionValor> LoadClasificacionesPermitidas(Guid sessionID, int idAlmacen)
        {
            ValidateSession(sessionID);
            List<Kernel.General.ClasificacionValor> items = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                items = Service.LoadClasificacionesPermitidas(idAlmacen);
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
        /// Adds one classification to a warehouse's permitted set inside a transaction. The service
        /// decides what happens to a pair that is already present.
        /// </summary>
        public void AgregarClasificacionPermitida(Guid sessionID, int idAlmacen, int idClasificacion)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.AgregarClasificacionPermitida(idAlmacen, idClasificacion);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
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
        /// Mirrors AgregarClasificacionPermitida: removes the pair with the same transaction
        /// handling, committing only after the service returns.
        /// </summary>
        public void QuitarClasificacionPermitida(Guid sessionID, int idAlmacen, int idClasificacion)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.QuitarClasificacionPermitida(idAlmacen, idClasificacion);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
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
        /// Catalog listing filtered by area ID. It starts from null rather than an empty table, so
        /// a handled failure yields null.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idArea)
        {
            ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                dataTable = Service.LoadList(idArea);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dataTable;
        }
        /// <summary>
        /// Lists the warehouses of an area for a given user through a local service variable. It
        /// returns an empty table after a handled failure.
        /// </summary>
        public DataTable LoadAlmacenesByUsuario(Guid sessionID, int idArea, int idUsuario)
        {
            DataTable dt = new DataTable();
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                var service = new AlmacenService(sessionID, Connection);
                dt = service.LoadAlmacenesByUsuario(idArea, idUsuario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }
        /// <summary>
        /// Reads the admin access rows of one user within a sucursal. It returns an empty table
        /// after a handled failure.
        /// </summary>
        public DataTable LoadAdminAccessByUser(Guid sessionID, int idSucursal, int idUsuario)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                dt = Service.LoadAdminAccessByUser(idSucursal, idUsuario);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Passes the whole accesosTable for one user to the service and returns its bool, or false
        /// after a handled failure. Unlike the other writes here, the facade begins no transaction
        /// and uses the two-argument service constructor.
        /// </summary>
        public bool SaveAdminAccess(Guid sessionID, int idUsuario, DataTable accesosTable)
        {
            bool result = false;
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                result = Service.SaveAdminAccess(idUsuario, accesosTable);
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
        /// Links warehouse idAlmacenProvision to warehouse idAlmacen as a provision source inside a
        /// transaction.
        /// </summary>
        public void AddAlmacenProvision(Guid sessionID, int idAlmacen, int idAlmacenProvision)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.AddAlmacenProvision(idAlmacen, idAlmacenProvision);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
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
        /// Takes the same two IDs as AddAlmacenProvision and forwards them unchanged to the
        /// service's update, inside a transaction.
        /// </summary>
        public void UpdateAlmacenProvision(Guid sessionID, int idAlmacen, int idAlmacenProvision)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.UpdateAlmacenProvision(idAlmacen, idAlmacenProvision);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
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
        /// Removes the provision link between the two warehouses. It commits only after the service
        /// returns and rolls back otherwise.
        /// </summary>
        public void RemoveAlmacenProvision(Guid sessionID, int idAlmacen, int idAlmacenProvision)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new AlmacenService(sessionID, Connection, Transaction);
                    Service.RemoveAlmacenProvision(idAlmacen, idAlmacenProvision);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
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
        /// Lists the provision links of a warehouse. The service method it calls is named
        /// LoadAlmacenesProvisiones, not LoadAlmacenProvisiones. It returns an empty table after a
        /// handled failure.
        /// </summary>
        public DataTable LoadAlmacenProvisiones(Guid sessionID, int idAlmacen)
        {
            ValidateSession(sessionID);
            DataTable lista = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new AlmacenService(sessionID, Connection);
                lista = Service.LoadAlmacenesProvisiones(idAlmacen);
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

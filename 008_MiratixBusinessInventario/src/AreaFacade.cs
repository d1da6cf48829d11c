/*
 * Exposes area operations as one call per operation. Each call checks the session, opens a
 * connection, builds an AreaService on that connection and delegates to the matching service
 * method. Writes run inside a transaction that is committed on success and rolled back in the
 * catch: user membership, opening and closing cortes, and saving physical counts. Reads and
 * SaveAdminAccess run on the bare connection. Connection, Transaction and Service are instance
 * members, so each call replaces the values left by the previous call. Errors go to
 * HandlException, and each method closes the connection in its finally block.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Collections.Generic;

namespace Miratix.Business.Inventario
{
	/// <summary>
	/// Adds area-specific operations to the catalog facade for AreaInfo. The service passed to the
	/// base in the constructor is session-less, so each method below builds its own session-bound
	/// AreaService.
	/// </summary>
	public class AreaFacade : CatalogFacade<AreaInfo, AreaService>
	{
        /// <summary>
        /// Links a user to an area inside its own transaction. The outer try covers opening the
        /// connection, and the inner try covers the insert and its commit.
        /// </summary>
        public void AddUser(Guid sessionID, int IdArea, int IdUsuario)
        {
            // Runs before the try block, so anything it throws bypasses HandlException and no
            // connection is opened.
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    // The service gets both the connection and the transaction, so its stored
                    // procedure call belongs to the transaction committed on the next line.
                    this.Service = new AreaService(sessionID, Connection, Transaction);
                    Service.AddUser(IdArea, IdUsuario);
                    Transaction.Commit();
                }
                catch (Exception err)
                {
                    this.HandlException(err);
                    Transaction.Rollback();
                }
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Removes the user-area link. It follows the same open, transaction, commit and rollback
        /// sequence as AddUser.
        /// </summary>
        public void RemoveUser(Guid sessionID, int idArea, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    this.Service = new AreaService(sessionID, Connection, Transaction);
                    Service.RemoveUser(idArea, idUsuario);
                    Transaction.Commit();
                }
                catch (Exception err)
                {
                    this.HandlException(err);
                    Transaction.Rollback();
                }

            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Returns the users linked to an area, read without a transaction.
        /// </summary>
        public DataTable LoadAreaAccess(Guid sessionID, int IdArea)
        {
            ValidateSession(sessionID);
            // If HandlException returns rather than throws, the caller gets this empty table
            // instead of data.
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadAreaAccess(IdArea);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }



        /// <summary>
        /// Lists a branch's areas through the single-argument service overload, which queries a
        /// different database function than the per-user overload below.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadList(idSucursal);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        /// <summary>
        /// Lists the branch's areas for one user through the service's user-aware overload.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal, int idUsuario)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadList(idSucursal, idUsuario);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        /// <summary>
        /// Lists an area's warehouses without passing any user id.
        /// </summary>
        public DataTable LoadAlmacenes(Guid sessionID, int idArea)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadAlmacenes(idArea);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        /// <summary>
        /// Same as the previous overload, except the user id is also passed to the service, which
        /// then uses a per-user database function.
        /// </summary>
        public DataTable LoadAlmacenes(Guid sessionID, int idArea, int idUsuario)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadAlmacenes(idArea, idUsuario);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        /// <summary>
        /// Obtiene los almacenes que se pueden usar para el inicio de un nuevo inventario, solo los almacenes que no tienen inventario.
        /// </summary>
        /// <param name="sessionID">Id de la sesión</param>
        /// <param name="idArea">Id del área</param>
        /// <returns>DataTable con la lista de almacenes</returns>
        public DataTable LoadAlmacenesReqInventario(Guid sessionID, int idArea)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadAlmacenesReqInventario(idArea);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        /// <summary>
        /// Returns the area's turnos as typed TurnoItem objects rather than a DataTable. The empty
        /// list created here is the fallback when an error is handled without rethrowing.
        /// </summary>
        public List<TurnoItem> LoadTurnos(Guid sessionID, int idArea)
        {
            ValidateSession(sessionID);
            List<TurnoItem> dt = new List<TurnoItem>();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadTurnos(idArea);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        /// <summary>
        /// Returns the area's turnos as a DataTable, read from a different database function than
        /// LoadTurnos.
        /// </summary>
        public DataTable LoadTurnosCorte(Guid sessionID, int idArea)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadTurnosCorte(idArea);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        /// <summary>
        /// Carga un Corte Actual
        /// </summary> 
        public CorteInfo LoadCorteActual(Guid sessionID, int idArea)
        {
            ValidateSession(sessionID);
            // A default CorteInfo is returned in two cases: when the service finds no row for the
            // area, and when HandlException returns after an error.
            CorteInfo dt = new CorteInfo();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadCorteActual(idArea);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        /// <summary>
        /// Loads a specific corte by its Guid instead of by area.
        /// </summary>
        public CorteInfo LoadCorte(Guid sessionID, Guid idCorte)
        {
            ValidateSession(sessionID);
            CorteInfo dt = new CorteInfo();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadCorte(idCorte);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }


        /// <summary>
        /// Abre un nuevo Corte.
        /// </summary> 
        public CorteInfo AbrirCorte(Guid sessionID, int idArea, int idTurno, int idUsuario)
        {
            ValidateSession(sessionID);
            CorteInfo infoCorte = new CorteInfo();
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    this.Service = new AreaService(sessionID, Connection, Transaction);
                    Service.AbrirCorte(idArea, idTurno, idUsuario);
                    Transaction.Commit();
                    // Reads the area's current corte after the commit, on the same connection, so
                    // the returned object reflects the committed insert.
                    infoCorte = Service.LoadCorteActual(idArea);
                }
                catch (Exception err)
                {
                    Transaction.Rollback();
                    this.HandlException(err);
                }
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return infoCorte;
        }

        /// <summary>
        /// Cierra un corte.
        /// </summary>
        public CorteInfo CerrarCorte(Guid sessionID, Guid idCorte, bool ajustarInventario, int idUsuario)
        {
            ValidateSession(sessionID);
            CorteInfo info = new CorteInfo();
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    this.Service = new AreaService(sessionID, Connection, Transaction);
                    // ajustarInventario is forwarded unchanged to the closing stored procedure.
                    Service.CerrarCorte(idCorte, ajustarInventario, idUsuario);
                    Transaction.Commit();
                    // Reloads the corte by id after the commit, so the returned info carries the
                    // values as stored after the close.
                    info = Service.LoadCorte(idCorte);
                }
                catch (Exception err)
                {
                    Transaction.Rollback();
                    this.HandlException(err);
                }
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return info;
        }

        /// <summary>
        /// Reads one warehouse's physical inventory rows without a transaction.
        /// </summary>
        public DataTable CargarInventarioFisico(Guid sessionID, int idAlmacen)
        {
            ValidateSession(sessionID);
            DataTable inventoryData = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                inventoryData = Service.CargarInventarioFisico(idAlmacen);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return inventoryData;
        }

        /// <summary>
        /// Saves every row of InventarioFisico for the corte and warehouse in one transaction. A
        /// failure at any row skips the commit and leads to Rollback. The table must have
        /// IdArticuloStock, CantidadT and CantidadF columns, because the service reads them per
        /// row.
        /// </summary>
        public void GuardarInventarioFisico(Guid sessionID, Guid idCorte, int idAlmacen, DataTable InventarioFisico)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    this.Service = new AreaService(sessionID, Connection, Transaction);
                    Service.GuardarInventarioFisico(idCorte, idAlmacen, InventarioFisico);
                    Transaction.Commit();
                }
                catch (Exception err)
                {
                    Transaction.Rollback();
                    this.HandlException(err);
                }
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Reads area admin-access rows for a user in a branch. SaveAdminAccess writes a table with
        /// IdArea and Acceso columns back for a user.
        /// </summary>
        public DataTable LoadAdminAccessByUser(Guid sessionID, int idSucursal, int idUsuario)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                this.Service = new AreaService(sessionID, Connection);
                dt = Service.LoadAdminAccessByUser(idSucursal, idUsuario);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return dt;
        }

        public bool SaveAdminAccess(Guid sessionID, int idUsuario, DataTable accesosTable)
        {
            // Stays false only when an error is handled without rethrowing, because the service
            // method either returns true or throws.
            bool res = false;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                // No transaction is started, so the service's adapter update runs on the bare
                // connection.
                this.Service = new AreaService(sessionID, Connection);
                res = Service.SaveAdminAccess(idUsuario, accesosTable);
            }
            catch (Exception err)
            {
                this.HandlException(err);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return res;
        }
        
        /// <summary>
        /// Passes CatalogFacade a service built by the internal parameterless AreaService
        /// constructor, which has no session and no connection.
        /// </summary>
        public AreaFacade():base (new AreaService())
		{
		}
    }
}

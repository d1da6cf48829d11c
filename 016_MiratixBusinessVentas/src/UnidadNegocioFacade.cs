/*
 * Facade for business units and user access to them. Each method validates the session, opens a
 * connection into the inherited Connection property and closes it in finally. The three methods
 * that change access also begin a transaction, run the service call inside it and commit only when
 * that call returns. The read methods return null when an error is handled without being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    public class UnidadNegocioFacade : CatalogFacade<UnidadNegocioInfo, UnidadNegocioService>
    {
        public UnidadNegocioFacade() : base(new UnidadNegocioService()) { }


        #region Metodos WEB

        /// <summary>
        /// Returns the units of a branch as a DataTable and keeps the new service in the inherited
        /// Service property.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal)
        {
            DataTable dt = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new UnidadNegocioService(sessionID, Connection);
                dt = Service.LoadList(idSucursal);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
            return dt;
        }

        /// <summary>
        /// Overload that returns typed UnidadNegocioItem rows for a branch and a user instead of a
        /// DataTable.
        /// </summary>
        public List<UnidadNegocioItem> LoadList(Guid sessionID, int idSucursal, int idUsuario)
        {
            List<UnidadNegocioItem> list = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                // This local named Service hides the inherited property, so the facade's own
                // Service is left as it was.
                UnidadNegocioService Service = new UnidadNegocioService(sessionID, Connection);
                list = Service.LoadList(idSucursal, idUsuario);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
            return list;
        }

        public void RemoveAcceso(Guid sessionID, int idUnidadNegocio, int idUser)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                // The inner try ties the transaction to the one service call: an error there is
                // handled and the transaction rolled back, while the outer catch covers opening
                // the connection.
                try
                {
                    Transaction = Connection.BeginTransaction();
                    // The service receives the transaction so that its changes commit or roll back
                    // together.
                    Service = new UnidadNegocioService(sessionID, Connection, Transaction);
                    Service.RemoveAcceso(idUnidadNegocio, idUser);
                    // Commit is reached only if RemoveAcceso returned without throwing.
                    Transaction.Commit();
                }
                catch (Exception ex) { HandlException(ex); Transaction.Rollback(); }
                
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
           
        }

        /// <summary>
        /// Overload that removes an access entry by its own id rather than by unit and user.
        /// </summary>
        public void RemoveAcceso(Guid sessionID, int id)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new UnidadNegocioService(sessionID, Connection, Transaction);
                    Service.RemoveAcceso(id);
                    Transaction.Commit();
                }
                catch (Exception ex) { HandlException(ex); Transaction.Rollback(); }

            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
        }

        /// <summary>
        /// Grants a user access to a unit, using the same transaction pattern as RemoveAcceso.
        /// </summary>
        public void SaveAcceso(Guid sessionID, int IdUnidadNegocio, int IdUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new UnidadNegocioService(sessionID, Connection, Transaction);
                    Service.SaveAcceso(IdUnidadNegocio, IdUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex) { HandlException(ex); Transaction.Rollback(); }

            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
        }

        /// <summary>
        /// Lists the access entries of one unit; no transaction is begun for this read.
        /// </summary>
        public DataTable LoadAccesos(Guid sessionID, int IdUnidadNegocio)
        {
            DataTable dt = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                UnidadNegocioService Service = new UnidadNegocioService(sessionID, Connection);
                dt = Service.LoadAccesos(IdUnidadNegocio);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
            return dt;
        }

        

        #endregion
    }
}

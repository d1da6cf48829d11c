/*
 * Exposes brand and sub-brand operations, keyed by a session Guid, on top of the generic
 * CatalogFacade for MarcaInfo. Each method validates the session, opens a connection through
 * DataServices, builds a MarcaService on it, delegates the work and closes the connection in
 * finally. The search runs without a transaction. Save, delete and status changes each open their
 * own transaction, commit on success, and roll back after HandlException when they fail.
 * Connection, Transaction and Service are inherited members that each call assigns.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class MarcaFacade : CatalogFacade<MarcaInfo, MarcaService>
    {
        #region Metodos
        public List<MarcaItem> BuscarMarcas(Guid sessionID, int idBranch, string keyword, int idServicioTipo)
        {
            // This call sits outside the try, so a session failure leaves the method before any
            // connection is opened.
            ValidateSession(sessionID);
            List<MarcaItem> resultList = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // The two-argument constructor passes a null transaction, so the search reads
                // outside any transaction.
                MarcaService service = new MarcaService(sessionID, Connection);

                resultList = service.BuscarMarcas(idBranch, keyword, idServicioTipo);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            // If HandlException returns without throwing, resultList is still null here, and
            // callers receive null rather than an empty list.
            return resultList;
        }

        public void SaveSubMarcas(Guid sessionID, int idSubMarca, string Nombre, int idMarca, int idCuenta)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // The transaction is opened inside the inner try and handed to the service, so
                    // the stored procedure and the commit share one unit of work.
                    Transaction = Connection.BeginTransaction();
                    Service = new MarcaService(sessionID, Connection, Transaction);
                    Service.SaveSubMarcas(idSubMarca, Nombre, idMarca, idCuenta);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception connectionEx)
            {
                // Reached when opening the connection fails, or when the inner catch itself
                // throws.
                HandlException(connectionEx);
            }
            finally
            {
                // Runs on every path, including after a rollback.
                DataServices.CloseConnection(Connection);
            }
        }

        public void DeleteSubMarcas(Guid sessionID, int idSubMarca)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    // Follows the same transaction pattern as SaveSubMarcas for a single delete.
                    Service = new MarcaService(sessionID, Connection, Transaction);
                    Service.DeleteSubMarcas(idSubMarca);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception connectionEx)
            {
                HandlException(connectionEx);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public void ChangeStatusSubMarcas(Guid sessionID, int idSubMarca, bool Activo)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new MarcaService(sessionID, Connection, Transaction);
                    Service.ChangeStatusSubMarcas(idSubMarca, Activo);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception connectionEx)
            {
                HandlException(connectionEx);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
        #endregion

        /// <summary>
        /// Hands the base class a MarcaService built by its internal parameterless constructor,
        /// which carries Guid.Empty as its session.
        /// </summary>
        public MarcaFacade()
            : base(new MarcaService())
        {

        }
    }
}

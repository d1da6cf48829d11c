/*
 * Handles cost centers: a filtered list per branch and the users allowed to access a cost center.
 * Reads call CentroCostoService on a plain connection. Access grants and removals run in a
 * transaction that is committed after the service call, or rolled back after HandlException when
 * it throws. The connection is closed in finally.
 */
using System;
using System.Data;
using Miratix;
using Miratix.Kernel.Search;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class CentroCostoFacade : CatalogFacade<CentroCostoInfo, CentroCostoService>
    {
        public CentroCostoFacade() : base(new CentroCostoService())
        {
        }

        /// <summary>
        /// type and id are forwarded untouched to the service together with the branch, and how
        /// they narrow the list is decided there.
        /// </summary>
        public DataTable LoadList(Guid sessionID, int idSucursal, string type, int id)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CentroCostoService oService = new CentroCostoService(sessionID, Connection);
                Data = oService.LoadList(idSucursal, type, id);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            // Null if loading failed and HandlException returned.
            return Data;
        }

        /// <summary>
        /// Removes a user's access to a cost center, and because BeginTransaction sits in the outer
        /// try, a failure there reaches the outer catch with no rollback.
        /// </summary>
        public void RemoverAcceso(Guid sessionID, int idCentroCosto, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentroCostoService(sessionID, Connection, Transaction);
                    Service.RemoverAcceso(idCentroCosto, idUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Grants a user access to a cost center under a transaction of its own, opened on the
        /// connection from the line above.
        /// </summary>
        public void InsertaAcceso(Guid sessionID, int idCentroCosto, int idUsuario)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new CentroCostoService(sessionID, Connection, Transaction);
                    Service.InsertaAcceso(idCentroCosto, idUsuario);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    HandlException(ex);
                    Transaction.Rollback();
                }
            }
            catch (Exception ex) { HandlException(ex); }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Lists the users with access to the given cost center through the service's
        /// LoadCentralAccesos, and returns null after a handled failure.
        /// </summary>
        public DataTable LoadCentralAccesos(Guid sessionID, int idCentroCosto)
        {
            ValidateSession(sessionID);
            DataTable Data = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CentroCostoService oService = new CentroCostoService(sessionID, Connection);
                Data = oService.LoadCentralAccesos(idCentroCosto);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(Connection); }
            return Data;
        }
    }
}

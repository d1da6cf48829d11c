/*
 * Runs operations on charge sheets for a valid session. Each method calls ValidateSession, opens a
 * connection into the inherited Connection property and builds a FichasTitService on it. The
 * connection is closed in finally, whether the call succeeds or fails. The two read methods run
 * without a transaction. Deactivate and ArmarCuenta begin a transaction, commit it on success, and
 * otherwise roll it back and rethrow to the outer catch, which passes the error to HandlException.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Fachada de las fichas de cargo a empleados (documento RH_FICHAS_CARGO).
    /// </summary>
    public class FichasTitFacade : DocumentFacade<FichasTitInfo, FichasTitDetail, FichasTitService>
    {
        public FichasTitFacade() : base(new FichasTitService()) { }

        public DataTable EmpleadoInfoADAM(Guid sessionID, string codigoEmpleado, int idSucursal)
        {
            ValidateSession(sessionID);
            // Stays null if the service call throws and HandlException returns without throwing.
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                FichasTitService service = new FichasTitService(sessionID, Connection);
                result = service.EmpleadoInfoADAM(codigoEmpleado, idSucursal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Runs after both success and failure, so the connection opened in the try block
                // is always released.
                DataServices.CloseConnection(Connection);
            }
            return result;
        }

        public int GetCuentaEmpleado(Guid sessionID, string idFichaTit)
        {
            ValidateSession(sessionID);
            // The method returns 0 when the lookup fails and HandlException does not throw.
            int result = 0;
            try
            {
                Connection = DataServices.OpenConnection();
                FichasTitService service = new FichasTitService(sessionID, Connection);
                result = service.GetCuentaEmpleado(idFichaTit);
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

        public void Deactivate(Guid sessionID, string idFichaTit)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    // The transaction is kept on the facade and handed to the service so that the
                    // deactivation runs inside it.
                    Transaction = DataServices.BeginTransaction(Connection);
                    FichasTitService service = new FichasTitService(sessionID, Connection, Transaction);
                    service.Deactivate(idFichaTit);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolling back undoes any partial change; rethrowing sends the error to the
                    // outer catch and HandlException, while the outer finally still closes the
                    // connection.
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
        /// Arma la cuenta de cada renglón de la ficha para su empleado y sucursal, en una sola
        /// transacción.
        /// </summary>
        public void ArmarCuenta(Guid sessionID, string idFichaTit)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = DataServices.BeginTransaction(Connection);
                    FichasTitService service = new FichasTitService(sessionID, Connection, Transaction);
                    // The sheet is read inside the same transaction, so its details, employee and
                    // branch are the values the accounts are built from.
                    FichasTitInfo ficha = service.GetDetail(idFichaTit);
                    // Every detail gets an account built for the sheet's employee and branch. If
                    // any call throws, the rollback undoes the accounts already built for earlier
                    // details. A sheet with no details commits without changes.
                    ficha.Details.ForEach(detail => service.ArmarCuenta(detail.ID, ficha.IdEmpleado, ficha.IdSucursal));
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
    }
}

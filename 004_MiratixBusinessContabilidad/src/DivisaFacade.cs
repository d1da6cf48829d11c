/*
 * Currency facade for session holders: it lists currencies, lists exchange rates and their
 * history, saves an exchange rate and looks up a currency detail by company. Every method follows
 * the same sequence. It validates the session outside the try block, opens a connection and
 * replaces the inherited Service with a DivisaService bound to that session and connection. It
 * then delegates and closes the connection in finally, whatever happened. Exceptions go to
 * HandlException, and if that does not rethrow, the caller gets the default result. No method
 * begins a transaction, so each service call runs on a bare connection.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using System.Data;


namespace Miratix.Business.Contabilidad
{
    public class DivisaFacade : CatalogFacade<DivisaInfo, DivisaService>
    {
        /// <summary>
        /// The parameterless service given to the base is replaced on each call by one bound to the
        /// session and a fresh connection.
        /// </summary>
        public DivisaFacade(): base (new DivisaService())
        {
        }

        public DataTable LoadList(Guid sessionID, int idEmpresa)
        {
            // Session validation sits before the try block, so a rejected session reaches the
            // caller directly instead of going through HandlException.
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                // Connection and Service are inherited members that every call overwrites, so the
                // service below always uses the connection opened here.
                Connection = DataServices.OpenConnection();
                Service = new DivisaService(sessionID, Connection);

                result = Service.LoadList(idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure, so the connection is released before the result
                // is returned.
                DataServices.CloseConnection(Connection);
            }

            // Stays null when the service threw and HandlException absorbed the error.
            return result;
        }

        /// <summary>
        /// Scoped by company alone, whereas LoadTiposCambio also narrows to a single currency.
        /// </summary>
        public DataTable LoadTiposCambioLST(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DivisaService(sessionID, Connection);

                result = Service.LoadTiposCambioLST(idEmpresa);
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

        public DataTable LoadTiposCambio(Guid sessionID, int idDivisa, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DivisaService(sessionID, Connection);

                result = Service.LoadTiposCambio(idDivisa, idEmpresa);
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

        public DataTable HistoricoTipoCambioList(Guid sessionID, int idDivisa, int idEmpresa)
        {
            ValidateSession(sessionID);
            DataTable result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DivisaService(sessionID, Connection);

                result = Service.HistoricoTipoCambioList(idDivisa, idEmpresa);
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

        public bool SaveTipoCambio(Guid sessionID, int idEmpresa, int idDivisaOrigen, int idDivisaDestino, decimal precioCompra, decimal precioVenta, decimal precioOtro)
        {
            // Starts false, so false comes back both when the service reports false and when an
            // exception is absorbed by HandlException.
            bool result = false;

            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DivisaService(sessionID, Connection);

                // Buy, sell and other prices go through unchanged for the pair from idDivisaOrigen
                // to idDivisaDestino within idEmpresa.
                result = Service.SaveTipoCambio(idEmpresa, idDivisaOrigen, idDivisaDestino, precioCompra, precioVenta, precioOtro);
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

        public DivisaInfo GetDetailByEmpresa(Guid sessionID, int idEmpresa)
        {
            ValidateSession(sessionID);
            DivisaInfo result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new DivisaService(sessionID, Connection);

                // Yields one DivisaInfo for the company, or null if the lookup failed and the
                // error was absorbed.
                result = Service.GetDetailByEmpresa(idEmpresa);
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
    }
}

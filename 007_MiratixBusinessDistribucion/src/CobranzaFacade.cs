/*
 * Exposes route and document queries for Cobranza records plus one transactional write. Each
 * method opens a connection, creates a CobranzaService bound to it and to the facade's
 * Transaction, and closes the connection in finally. Only EnqueueCobranza begins a transaction: it
 * commits on success, and on failure it rolls back and rethrows so HandlException receives the
 * exception.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// The base receives a fresh CobranzaService from the parameterless constructor, while each
    /// method below creates its own service bound to the caller's sessionID.
    /// </summary>
    public class CobranzaFacade : DocumentFacade<CobranzaInfo, CobranzaDetail, CobranzaService>
    {
        #region Constructores
        public CobranzaFacade()
            : base(new CobranzaService())
        { }
        #endregion

        #region Métodos Públicos
        /// <summary>
        /// Takes a single fecha rather than a date range and returns an empty DataTable after a
        /// handled failure.
        /// </summary>
        public DataTable GetRutasReparto(Guid sessionID, int idSucursal, DateTime fecha)
        {
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                CobranzaService cobranzaService = new CobranzaService(sessionID, this.Connection, this.Transaction);
                dt = cobranzaService.GetRutasReparto(idSucursal, fecha);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }

        /// <summary>
        /// Fetches the Cobranza document for one route and date. It returns null if the service
        /// call fails and HandlException returns.
        /// </summary>
        public CobranzaInfo GetCobranzaDocumento(Guid sessionID, int idRutaReparto, DateTime fecha)
        {
            ValidateSession(sessionID);
            CobranzaInfo cobranza = null;
            try
            {
                Connection = DataServices.OpenConnection();
                CobranzaService cobranzaService = new CobranzaService(sessionID, this.Connection, this.Transaction);
                cobranza = cobranzaService.GetCobranzaDocumento(idRutaReparto, fecha);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return cobranza;
        }

        /// <summary>
        /// Passes the document to the service's EnqueueCobranza inside a transaction and returns
        /// the service's result. After a handled failure the caller gets back the object it passed
        /// in, because the assignment never happens.
        /// </summary>
        public CobranzaInfo EnqueueCobranza(Guid sessionID, CobranzaInfo cobranza)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CobranzaService cobranzaService = new CobranzaService(sessionID, this.Connection, this.Transaction);
                    cobranza = cobranzaService.EnqueueCobranza(cobranza);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Discards the service's writes before the exception reaches the outer catch.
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
                // Runs on every path, closing the connection whether the write committed or rolled
                // back.
                DataServices.CloseConnection(this.Connection);
            }
            return cobranza;
        }
        #endregion
    }
}

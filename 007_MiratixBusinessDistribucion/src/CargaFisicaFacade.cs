/*
 * Wraps load operations behind session-checked entry points. Each method opens a connection and
 * builds a CargaFisicaService bound to that connection and to the facade's Transaction. It then
 * delegates the work and closes the connection in a finally block. The two query methods start no
 * transaction. The three write methods begin one before creating the service, commit once the
 * service calls return, and on failure roll back and rethrow so the outer catch passes the
 * exception to HandlException. Connection and Transaction are facade fields that every call
 * overwrites, so two calls running at once on one instance would share and replace each other's
 * state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Document facade for load records. The parameterless constructor gives the base a fresh
    /// CargaFisicaService, while each method below builds its own service bound to the caller's
    /// sessionID.
    /// </summary>
    public class CargaFisicaFacade : DocumentFacade<CargaFisicaInfo, CargaFisicaDetail, CargaFisicaService>
    {
        #region Constructores
        public CargaFisicaFacade()
            : base(new CargaFisicaService())
        { }
        #endregion

        #region Métodos Públicos
        /// <summary>
        /// Returns the route table the service builds for idSucursal between fechaIni and fechaFin,
        /// filtered by the porCargar flag. If the service throws and HandlException returns, the
        /// empty DataTable created here is returned instead.
        /// </summary>
        public DataTable GetRutasReparto(Guid sessionID, int idSucursal, DateTimeOffset fechaIni, DateTimeOffset fechaFin, bool porCargar)
        {
            // Runs before the try block, so anything it raises bypasses HandlException, and no
            // connection has been opened yet.
            ValidateSession(sessionID);
            DataTable dt = new DataTable();
            try
            {
                Connection = DataServices.OpenConnection();
                // No transaction is started for this read, so the service receives whatever the
                // Transaction field currently holds.
                CargaFisicaService cargaFisicaService = new CargaFisicaService(sessionID, this.Connection, this.Transaction);
                dt = cargaFisicaService.GetRutasReparto(idSucursal, fechaIni, fechaFin, porCargar);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is released on
                // every path that entered the try.
                DataServices.CloseConnection(this.Connection);
            }
            return dt;
        }

        /// <summary>
        /// Lists the detail rows for one route in the date range. The list starts empty, so a
        /// handled failure returns an empty list rather than null.
        /// </summary>
        public List<CargaFisicaDetail> GetCargaFisicaDocumentos(Guid sessionID, int idRutaReparto, DateTimeOffset fechaIni, DateTimeOffset fechaFin, bool porCargar)
        {
            ValidateSession(sessionID);
            List<CargaFisicaDetail> cargaFisicaDetail = new List<CargaFisicaDetail>();
            try
            {
                Connection = DataServices.OpenConnection();
                CargaFisicaService cargaFisicaService = new CargaFisicaService(sessionID, this.Connection, this.Transaction);
                cargaFisicaDetail = cargaFisicaService.GetCargaFisicaDocumentos(idRutaReparto, fechaIni, fechaFin, porCargar);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return cargaFisicaDetail;
        }

        /// <summary>
        /// Saves the load and, in the same transaction, applies the transfer, so both steps commit
        /// or roll back together.
        /// </summary>
        public CargaFisicaInfo CargarDocumento(Guid sessionID, CargaFisicaInfo cargaFisica)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CargaFisicaService cargaFisicaService = new CargaFisicaService(sessionID, this.Connection, this.Transaction);
                    cargaFisica = cargaFisicaService.CargarDocumento(cargaFisica);
                    // The Identity returned by the save is trimmed before comparing. For example,
                    // "   " counts as blank and skips AplicarTraspaso, while "A1" triggers it.
                    if(cargaFisica.Identity.Trim()!= string.Empty)
                        cargaFisica = cargaFisicaService.AplicarTraspaso(cargaFisica, null);
                    // Reached only after both service calls complete without throwing.
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes every write made under this transaction. The rethrow then hands the
                    // exception to the outer catch.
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
                DataServices.CloseConnection(this.Connection);
            }
            // After a handled failure, this returns either the argument as passed in or, if
            // CargarDocumento finished before a later step failed, the record it returned, even
            // though its writes were rolled back.
            return cargaFisica;
        }

        /// <summary>
        /// Calls the service's AplicarCargaDocumento for idDocumento and origen in its own
        /// transaction. cargaFisica stays null unless the service returns, so a handled failure
        /// yields null.
        /// </summary>
        public CargaFisicaInfo AplicarCargaDocumento(Guid sessionID, string idDocumento, string origen)
        {
            ValidateSession(sessionID);
            CargaFisicaInfo cargaFisica = null;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CargaFisicaService cargaFisicaService = new CargaFisicaService(sessionID, this.Connection, this.Transaction);
                    cargaFisica = cargaFisicaService.AplicarCargaDocumento(idDocumento, origen);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back before rethrowing so that no partial apply is committed.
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
                DataServices.CloseConnection(this.Connection);
            }
            return cargaFisica;
        }

        /// <summary>
        /// Follows the same transaction pattern as AplicarCargaDocumento, calling the service's
        /// CancelarAplicarCargaDocumento instead, and returns null when a failure is handled.
        /// </summary>
        public CargaFisicaInfo CancelarAplicarCargaDocumento(Guid sessionID, string idDocumento, string origen)
        {
            ValidateSession(sessionID);
            CargaFisicaInfo cargaFisica = null;
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CargaFisicaService cargaFisicaService = new CargaFisicaService(sessionID, this.Connection, this.Transaction);
                    cargaFisica = cargaFisicaService.CancelarAplicarCargaDocumento(idDocumento, origen);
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
                DataServices.CloseConnection(this.Connection);
            }
            return cargaFisica;
        }
        #endregion
    }
}

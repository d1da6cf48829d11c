/*
 * Facade over ProgramacionReciboAdamService for programaciones of ADAM receipts: generating one,
 * building a comparison PDF and download data, reading its Job and cancelling it. Each method
 * validates the session, opens the default connection, creates the service on it and closes the
 * connection in finally. Only GenerarProgramacion and CancelarProgramacion begin a transaction,
 * committing on success and rolling back and rethrowing on failure. The read methods pass the
 * current Transaction member without beginning one and return an empty or null default if the
 * service call does not complete.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;
using Microsoft.Reporting.WebForms;
using Miratix.Kernel.Queue;

namespace Miratix.Business.RH
{
    public class ProgramacionReciboAdamFacade : DocumentFacade<ProgramacionReciboAdamInfo, ProgramacionReciboAdamDetail, ProgramacionReciboAdamService>
    {
        public ProgramacionReciboAdamFacade() : base(new ProgramacionReciboAdamService()) { }

        /// <summary>
        /// idSucursal and the NominaAdamInfo go to the service unchanged; everything the service
        /// writes commits together or not at all.
        /// </summary>
        public void GenerarProgramacion(Guid sessionID, int idSucursal, NominaAdamInfo nominaAdam)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ProgramacionReciboAdamService(sessionID, Connection, Transaction);
                    Service.GenerarProgramacion(idSucursal, nominaAdam);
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

        public byte[] GenerarComparativoPDF(Guid sessionID, string idProgramacion)
        {
            ValidateSession(sessionID);
            // Starts as an empty array so callers get zero bytes, not null, when the service call
            // does not complete and the method still reaches its return.
            byte[] data = new byte[0];
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ProgramacionReciboAdamService(sessionID, Connection, Transaction);
                data = Service.GenerarComparativoPDF(idProgramacion);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return data;
        }

        /// <summary>
        /// Takes a reference programación id and returns the id the service produces for the
        /// download, or an empty string if none is assigned.
        /// </summary>
        public string GenerarDescargaComprobantes(Guid sessionID, string idProgramacionReferencia)
        {
            ValidateSession(sessionID);
            string idProgramacion = string.Empty;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ProgramacionReciboAdamService(sessionID, Connection, Transaction);
                idProgramacion = Service.GenerarDescargaComprobantes(idProgramacionReferencia);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return idProgramacion;
        }

        /// <summary>
        /// Returns null if the lookup does not complete; Job is the type from Miratix.Kernel.Queue.
        /// </summary>
        public Job GetProgramacionReciboAdmaJob(Guid sessionID, string idProgramacion)
        {
            ValidateSession(sessionID);
            Job ret = null;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ProgramacionReciboAdamService(sessionID, Connection, Transaction);
                ret = Service.GetProgramacionReciboAdmaJob(idProgramacion);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return ret;
        }

        /// <summary>
        /// Cancelling is done by Service.Deactivate inside a transaction, so a failure leaves the
        /// programación as it was before the call.
        /// </summary>
        public void CancelarProgramacion(Guid sessionID, string idProgramacion)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    Service = new ProgramacionReciboAdamService(sessionID, Connection, Transaction);
                    Service.Deactivate(idProgramacion);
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
        /// Returns the bytes the service gathers for the programación's receipts, or an empty array
        /// by default.
        /// </summary>
        public byte[] GetRecibosToDownload(Guid sessionID, string idProgramacion)
        {
            ValidateSession(sessionID);
            byte[] ret = new byte[0];
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ProgramacionReciboAdamService(sessionID, Connection, Transaction);
                ret = Service.GetRecibosToDownload(idProgramacion);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return ret;
        }

        /// <summary>
        /// Returns a string from the service for the programación, empty by default, whereas
        /// GetRecibosToDownload returns bytes.
        /// </summary>
        public string GetFileToDownload(Guid sessionID, string idProgramacion)
        {
            ValidateSession(sessionID);
            string ret = string.Empty;
            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ProgramacionReciboAdamService(sessionID, Connection, Transaction);
                ret = Service.GetFileToDownload(idProgramacion);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return ret;
        }
    }
}

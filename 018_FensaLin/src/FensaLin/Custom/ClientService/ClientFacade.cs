/*
 * Exposes three session-checked entry points for a client job queue: listing the jobs for a
 * device, enqueueing a job that emails a fiscal document, and saving a job's state. Each method
 * validates the session, opens a connection into the inherited Connection property, begins a
 * transaction, hands both to a new ClientService, commits, and closes the connection in finally. A
 * failure in the inner block is rolled back and rethrown to the outer catch, which passes it to
 * HandlException. Connection and Transaction are instance properties, so calls made on the same
 * instance overwrite each other's values.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

using Miratix.Kernel;
using Miratix.Data;

namespace FensaLin.Custom.ClientService
{
    public class ClientFacade : Facade
    {
        public List<JobClientServiceInfo> LoadTareas(Guid sessionID, string deviceName)
        {
            // ValidateSession runs outside the try, so anything it throws bypasses HandlException
            // and no connection is opened.
            base.ValidateSession(sessionID);

            // Stays null if HandlException returns without throwing, so the method can then return
            // null to its caller.
            List<JobClientServiceInfo> info = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    ClientService service = new ClientService(sessionID, this.Connection, this.Transaction);
                    info = service.LoadTareas(deviceName);

                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The rollback comes before the rethrow so nothing written by the service
                    // survives a failure; the outer catch then sees the same exception.
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure, so the connection is released even when
                // HandlException throws.
                DataServices.CloseConnection(this.Connection);
            }

            return info;
        }

        public void EnqueueComprobante(Guid sessionID, string serie, int folio, int idServidorSmpt, string correo)
        {
            base.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    ClientService service = new ClientService(sessionID, this.Connection, this.Transaction);
                    // The queued job is visible to readers only after the Commit below succeeds.
                    service.EnqueueComprobante(serie, folio, idServidorSmpt, correo);

                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        public void UpdateJob(Guid sessionID, JobClientServiceInfo info)
        {
            base.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    ClientService service = new ClientService(sessionID, this.Connection, this.Transaction);
                    // The service writes the id returned by the procedure back into this same info
                    // object, so the caller's instance carries it after the call.
                    service.UpdateJob(info);

                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }
    }

    /// <summary>
    /// OptOut makes Newtonsoft serialize every public property unless it is marked to be ignored.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class JobClientServiceInfo
    {
        public int IdJobClientService { get; set; }
        public string DeviceName { get; set; }
        public string Reference { get; set; }
        public string Assembly { get; set; }
        public string ClassName { get; set; }
        public string Parameters { get; set; }
        public bool Completed { get; set; }
        public bool Error { get; set; }
        public string ErrorText { get; set; }
        /// <summary>
        /// TimeStart and TimeEnd keep DateTimeOffset.MinValue unless set, and that value is what
        /// UpdateJob sends.
        /// </summary>
        public DateTimeOffset TimeStart { get; set; }
        public DateTimeOffset TimeEnd { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Reference and Parameters are left null; only the four strings below start empty.
        /// </summary>
        public JobClientServiceInfo()
        {
            this.DeviceName = string.Empty;
            this.Assembly = string.Empty;
            this.ClassName = string.Empty;
            this.ErrorText = string.Empty;
        }
    }

}

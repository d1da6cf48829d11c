/*
 * Session-checked entry points for bank statements. Each validates the session, opens its own
 * connection, delegates to EstadoCuentaBancarioService or JobService and closes the connection in
 * a finally block. Queuing an import, reconciling lines and transferring a reconciliation each run
 * in one transaction that commits on success and rolls back before rethrowing; the read methods
 * begin none. Errors end in HandlException. Methods that return a value hand back their initial
 * value (0, a new Job, an empty list or null) when HandlException returns without throwing.
 */
namespace Miratix.Business.Tesoreria
{
    using Miratix.Business.Translator;
    using Miratix.Data;
    using Miratix.Kernel.Business;
    using Miratix.Kernel.Queue;
    using System;
    using System.Collections.Generic;

    public class EstadoCuentaBancarioFacade : DocumentFacade<EstadoCuentaBancarioInfo, EstadoCuentaBancarioDetail, EstadoCuentaBancarioService>
    {
        public EstadoCuentaBancarioFacade()
            : base(new EstadoCuentaBancarioService())
        { }

        /// <summary>
        /// Encola una tarea de transpilado
        /// </summary>
        public int EncolarTranspiler(Guid sessionID, EstadoCuentaBancarioFormato info)
        {
            // Holds the lot number returned by the service; jobTranspilerStatus takes the same
            // number to look up the job through JobService.
            int idLote = 0;

            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    var service = new EstadoCuentaBancarioService(sessionID, this.Connection, this.Transaction);
                    idLote = service.EncolarTranspiler(info); 

                    this.Transaction.Commit();
                }
                catch (Exception)
                {
                    this.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return idLote;
        }

        /// <summary>
        /// Obtiene el estado del trabajo
        /// </summary>
        public Job jobTranspilerStatus(Guid sessionID, int idLote)
        {
            this.ValidateSession(sessionID);

            // This new Job is what the caller receives if the lookup fails and HandlException does
            // not throw.
            var job = new Job();

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    var service = new JobService(sessionID, this.Connection, this.Transaction);
                    job = service.GetDetail(idLote);
                }
                catch (Exception ex)
                {
                    this.HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return job;
        }

        public void ConciliarDetalle(Guid sessionID, List<EstadoCuentaBancarioConciliarItem> conciliados)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    var service = new EstadoCuentaBancarioService(sessionID, this.Connection, this.Transaction);

                    // Only items with Sel set are reconciled. All selected items share one
                    // transaction, so either every one is committed or, if any call fails, none
                    // is.
                    foreach (var item in conciliados)
                    {
                        if (item.Sel)
                        {
                            service.ConciliarDetalle(item.IdEstadosCuentaBancariosDet, item.IdReferenciaDocumento, item.FolioPoliza, item.IdPoliza, item.IdPolizaDet, item.IdPolizaContpac, item.IdPolizaDetContpac, item.Origen);

                        }
                    }
                    this.Transaction.Commit();
                }
                catch (Exception)
                {
                    this.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        public void TransferirConciliacion(Guid sessionID, EstadoCuentaBancarioInfo EstadoCuentaBancarioDestino)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    var service = new EstadoCuentaBancarioService(sessionID, this.Connection, this.Transaction);
                    // The whole transfer runs in one transaction and is rolled back if the service
                    // throws.
                    service.TransferirConciliacion(EstadoCuentaBancarioDestino);

                    this.Transaction.Commit();
                }
                catch (Exception)
                {
                    this.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        /// <summary>
        /// A read without a transaction that returns the service's list of
        /// EstadoCuentaBancarioConciliarItem for the statement, origin and account. It is also the
        /// method that GetAsyncConciliarIngresos queues by name.
        /// </summary>
        public List<EstadoCuentaBancarioConciliarItem> ConciliarIngresos(Guid sessionID, string idEstadoCuentaBancario, string origen, string cuenta)
        {
            this.ValidateSession(sessionID);

            var ecconInfo=new List<EstadoCuentaBancarioConciliarItem>();

            try
            {
                this.Connection = DataServices.OpenConnection();

                var service = new EstadoCuentaBancarioService(sessionID, this.Connection, this.Transaction);
                ecconInfo = service.ConciliarIngresos(idEstadoCuentaBancario, origen, cuenta);

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return ecconInfo;
        }

        /// <summary>
        /// Encola la conciliación de ingresos como tarea asíncrona
        /// </summary>
        /// <returns>La tarea encolada</returns>
        public AsyncTaskInfo GetAsyncConciliarIngresos(Guid sessionID, string idEstadoCuentaBancario, string origen, string cuenta)
        {
            this.ValidateSession(sessionID);

            AsyncTaskInfo res = null;

            try
            {
                // No connection is opened here; only the task is queued.
                var service = new AsyncTaskFacade();
                // The target method is named by string and its arguments are passed positionally.
                // They must match the name and parameter order of ConciliarIngresos on this
                // facade.
                res = service.QueueTask(sessionID, this, "ConciliarIngresos", new Object[] { sessionID, idEstadoCuentaBancario, origen, cuenta });

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }

            return res;
        }

        public byte[] ToPdf(Guid sessionID, string idEstadoCuentaBancario, decimal saldoEmpresa, decimal saldoEstadoCuentaBancario)
        {
            this.ValidateSession(sessionID);

            byte[] buffer = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // Loads the statement without a transaction and renders it with the two balances
                // supplied by the caller.
                var facade = new EstadoCuentaBancarioService(sessionID, this.Connection);
                var info = facade.GetDetail(idEstadoCuentaBancario);
                buffer = facade.ToPdf(info, saldoEmpresa, saldoEstadoCuentaBancario);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            // Null if loading or rendering failed and HandlException did not throw.
            return buffer;
        }
    }
}

using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Tracing;


namespace FensaLin.Custom.Dorrivan
{
    /// <summary>
    /// Job para la generación automática del estatus de los comprobantes fiscales de la recepcion de mercancia por traspasos
    /// </summary>
    public class JobComprobantesComprasStatus : IQueueable
    {
        /// <summary>
        /// The connection and transaction fields are shared by Execute. Transaction is never
        /// assigned, so it stays null.
        /// </summary>
        private IDbConnection Connetion = null;
        private IDbTransaction Transaction = null;
        /// <summary>
        /// Constante que representa el tag del job de comprobantes compras.
        /// </summary>
        public const string TAG = "PURCHASING_COMPROBANTES_STATUS";

        #region Encolar
        /// <summary>
        /// Encolar la ejecución de los comprobantes.
        /// </summary>
        /// <param name="schedule">Información de programación</param>
        /// <param name="connection">Conexión por medio de la cual se encolará el nuevo job. Esta conexión debe estar interviniendo en la transacción del job actual.</param>
        /// <param name="transaction">Transacción en la que se encolará el nuevo job. Esta transación debe ser la misma que contiene el job actual.</param>
        /// <exception cref="Miratix.Kernel.Business.BusinessException">Se produjo un error al encolar este job.</exception>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                // The job is enqueued under the system session, not the caller's. The caller's
                // connection and transaction are passed through so the enqueue commits or rolls
                // back with the caller's work.
                Guid session = SystemSession.SessionID;
                JobService jobService = new JobService(session, connection, transaction);

                Job X = new Job();
                X.ReferenceDate = DateTime.Now;
                // The job takes no parameters. Execute never reads job.Parameters.
                X.Parameters = string.Empty;
                // The reference is the minute-resolution timestamp ("yyyyMMddHHmm", 12 digits)
                // followed by the schedule identity. Two enqueues of the same schedule within one
                // minute get the same reference.
                X.Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity;
                X.ScheduleDate = DateTimeOffset.Now;

                jobService.EnqueueJob(TAG, X);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al encolar el job " + TAG, ex);
            }
        }
        #endregion Encolar

        /// <summary>
        /// Ejecutar la generación del estatus.
        /// </summary>
        /// <param name="job">Información del job actual.</param>
        /// <param name="connection">Conexión por medio de la cual se realizará las operaciones del job</param>
        /// <param name="transaction">Transacción que se usará para las operaciones del job.</param>
        /// <exception cref="Miratix.Kernel.Business.BusinessException">Se produjo un error al generar los estatus.</exception>
        public virtual void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // Execute ignores the queue's connection and transaction. The stored procedure runs on
            // a connection opened here, so its effects do not depend on whether the queue
            // transaction commits.
            try
            {
                EventLog.WriteEntry("Iniciando proceso de actualizacion de status de los comprobantes fiscales", EventLogType.Information);

                Connetion = DataServices.OpenConnection();
                // Transaction is the null field, so the procedure runs without an explicit
                // transaction on the new connection.
                StoredProcedure sp = new StoredProcedure("Purchasing", "DorrivanComprobantesLog", Connetion, Transaction);
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block closes the connection even when the procedure throws, and the
                // exception still reaches the queue.
                DataServices.CloseConnection(Connetion);
            }
        }
    }
}

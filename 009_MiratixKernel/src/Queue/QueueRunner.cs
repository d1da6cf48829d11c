using System;
using System.Data;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;
using Miratix.Kernel.Tracing;

namespace Miratix.Kernel.Queue
{
    /// <summary>
    /// Ejecutor de la cola de trabajos: revisa las programaciones (schedules) una vez por minuto y
    /// encola los trabajos de sus orígenes, y ejecuta los trabajos pendientes de cada origen con la
    /// clase IQueueable registrada (ensamblado y clase del origen). Lo arranca y lo detiene el host.
    /// </summary>
    public class QueueRunner
    {
        private CancellationTokenSource _TokenSource;
        private Task _Task;
        private DateTimeOffset _LastScheduleReview = DateTimeOffset.MinValue;

        /// <summary>
        /// Tiempo de espera entre dos revisiones de la cola.
        /// </summary>
        public TimeSpan Interval { get; set; }

        public QueueRunner()
        {
            this.Interval = TimeSpan.FromSeconds(15);
        }

        /// <summary>
        /// Inicia la revisión periódica en segundo plano.
        /// </summary>
        public void Start()
        {
            _TokenSource = new CancellationTokenSource();
            _Task = Task.Run(() => Run(_TokenSource.Token));
        }

        /// <summary>
        /// Detiene la revisión periódica y espera a que termine el ciclo en curso.
        /// </summary>
        public void Stop()
        {
            if (_TokenSource == null)
                return;

            _TokenSource.Cancel();
            try
            {
                _Task.Wait();
            }
            catch (AggregateException)
            {
            }
        }

        private async Task Run(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    ReviewSchedules(DateTimeOffset.Now);
                    ProcessQueue();
                }
                catch (Exception ex)
                {
                    EventLog.LogException(ex);
                }

                try
                {
                    await Task.Delay(Interval, token);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Revisa las programaciones activas (una sola vez por minuto) y, para cada una que se cumple,
        /// registra la revisión y encola los trabajos de sus orígenes.
        /// </summary>
        public void ReviewSchedules(DateTimeOffset fecha)
        {
            DateTimeOffset minute = new DateTimeOffset(fecha.Year, fecha.Month, fecha.Day, fecha.Hour, fecha.Minute, 0, fecha.Offset);
            if (minute <= _LastScheduleReview)
                return;
            _LastScheduleReview = minute;

            Guid sessionID = Server.SystemSession.SessionID;
            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                ScheduleService scheduleService = new ScheduleService(sessionID, connection);
                foreach (ScheduleInfo schedule in scheduleService.LoadSchedules())
                {
                    if (!scheduleService.ReviewSchedule(fecha, schedule))
                        continue;

                    scheduleService.UpdateReview(schedule.Identity, fecha);

                    JobSourceService jobSourceService = new JobSourceService(sessionID, connection);
                    foreach (JobSourceInfo source in jobSourceService.LoadJobBySchedule(schedule.Identity))
                    {
                        try
                        {
                            CreateQueueable(source, connection, null).Enqueue(schedule, connection);
                        }
                        catch (Exception ex)
                        {
                            EventLog.LogException(ex);
                        }
                    }
                }
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Ejecuta los trabajos pendientes de todos los orígenes.
        /// </summary>
        public void ProcessQueue()
        {
            Guid sessionID = Server.SystemSession.SessionID;
            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                JobSourceService jobSourceService = new JobSourceService(sessionID, connection);
                foreach (JobSourceInfo source in jobSourceService.LoadSources())
                {
                    JobService jobService = new JobService(sessionID, connection, null);
                    foreach (DataRow row in jobService.LoadJobQueue(source.Identity).Rows)
                        RunJob(jobService.GetDetail((int)row["IdJobQueue"]), connection);
                }
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
        }

        /// <summary>
        /// Ejecuta un trabajo en su propia transacción y lo marca completado, o registra el mensaje
        /// de su error.
        /// </summary>
        public void RunJob(Job job, IDbConnection connection)
        {
            JobService jobService = new JobService(Server.SystemSession.SessionID, connection, null);
            DateTimeOffset startDate = DateTimeOffset.Now;
            IDbTransaction transaction = DataServices.BeginTransaction(connection);
            try
            {
                CreateQueueable(job.Source, connection, transaction).Execute(job, connection, transaction);
                transaction.Commit();
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                jobService.SetJobError(job.ID, ex.Message, startDate);
                return;
            }

            jobService.CompleteJob(job.ID, startDate);
        }

        /// <summary>
        /// Crea la instancia de la clase del origen desde su ensamblado registrado (con la transacción
        /// abierta en la conexión, si la hay).
        /// </summary>
        private IQueueable CreateQueueable(JobSourceInfo source, IDbConnection connection, IDbTransaction transaction)
        {
            EnsambladoService ensambladoService = new EnsambladoService(Server.SystemSession.SessionID, connection, transaction);
            EnsambladoInfo ensamblado = ensambladoService.GetDetailFromCache(source.IdEnsamblado);

            Assembly asm = Assembly.Load(ensamblado.AssemblyName);
            IQueueable queueable = asm.CreateInstance(source.Clase) as IQueueable;
            if (queueable == null)
                throw new BusinessException("La clase " + source.Clase + " no existe en " + ensamblado.AssemblyName + " o no implementa IQueueable.");

            return queueable;
        }
    }
}

using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;

namespace Miratix.Kernel.Notification
{
	/// <summary>
	/// Propagador de Eventos
	/// </summary>
	public class JobBroadcast : IQueueable
	{
		/// <summary>
		/// Queue tag under which Enqueue schedules this job.
		/// </summary>
		const string TAG = "KERNEL_BROADCAST";

		private IDbConnection Connection;
		private IDbTransaction Transaction;

		/// <summary>
		/// Ejecuta la propagación de los eventos
		/// </summary>
		/// <param name="job">En control del trabajo</param>
		/// <param name="connection">Conexión a base de datos</param>
		/// <param name="transaction">Transacción</param>
		public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
		{
			// Only the event list is read through the job's connection and transaction. Each event
			// opens its own connection inside PropageAction.
			try
			{
				Connection = connection;
				Transaction = transaction;
			
				DataTable eventsTable = LoadEvents();
				foreach (DataRow row in eventsTable.Rows)
				{
					int idEvento =(int)row["IdBroadcastEvent"];
                    // Propaga el mensaje
                    Broadcast.PropageAction(idEvento);
  				}
			}
			catch (BusinessException ex){
				// A BusinessException passes through without another wrapper.
				throw ex;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al procesar los eventos", ex);
			}
		}

		/// <summary>
		/// Execute must set Connection and Transaction before this runs.
		/// </summary>
		public DataTable LoadEvents()
		{
			try
			{
				FunctionSQL f = new FunctionSQL("dbo", "fxWaitingEvents", Connection, Transaction);
				return f.GetTable();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al consultar los eventos en espera", ex);
			}
		}

		/// <summary>
		/// Agenda el trabajo
		/// </summary>
		/// <param name="schedule">Programación de tarea</param>
		/// <param name="connection">Conexión a base de datos</param>
		/// <param name="transaction">Transacción</param>
		public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction)
		{
			try
			{
				JobService jobService = new JobService(Server.SystemSession.SessionID, connection, transaction);
				Job job = new Job();
				job.ReferenceDate = System.DateTime.Now;
				job.Parameters = string.Empty;
				// The reference is the time to the minute, pattern yyyyMMddHHmm, followed by the
				// schedule identity. Two enqueues of one schedule in the same minute get the same
				// reference.
				job.Reference = System.DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity;
				job.ScheduleDate = System.DateTimeOffset.Now;

				jobService.EnqueueJob(TAG, job);
			}
			catch (BusinessException ex){
				throw ex;
			}
			catch (Exception ex)
			{
				throw new BusinessException("", ex);
			}
		}
	}
}

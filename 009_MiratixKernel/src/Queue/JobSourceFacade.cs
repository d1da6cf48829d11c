/*
 * Exposes job-source queries that work per call. Each method validates the session, opens a
 * connection and builds a JobSourceService on it with no transaction. It then delegates to the
 * service and closes the connection in a finally block. Failures inside the try go to
 * HandlException. Because items starts as null, a failure that does not escape that handler yields
 * a null result.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Queue
{
	/// <summary>
	/// Implementa los métodos del Facade para JobSource.
	/// </summary>
	public class JobSourceFacade : CatalogFacade<JobSourceInfo, JobSourceService>
	{
		#region constructors

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="JobSourceFacade"/>.
		/// </summary>
		public JobSourceFacade()
			:base(new JobSourceService())
		{
		}

		#endregion

        /// <summary>
        /// Carga la configuración de las fuentes de los jobs.
        /// </summary>
        public List<JobSourceInfo> LoadSources(Guid sessionID)
        {
            // Validation runs outside the try, so anything it throws skips HandlException and
            // happens before any connection is opened.
            ValidateSession(sessionID);
            
            List<JobSourceInfo> items = null;

            try
            {
                // The connection is kept in the inherited Connection property, which the finally
                // block closes whether or not loading succeeded.
                Connection = DataServices.OpenConnection();
                JobSourceService engine = new JobSourceService(sessionID, Connection);
                
                items = engine.LoadSources();
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return items;
        }

        /// <summary>
        /// Looks up queue items by the source's tag through fxJobQueueByTag, limited to the
        /// fechaInicial–fechaFinal range, and maps each row to a JobItem.
        /// </summary>
        public List<JobItem> LoadJobQueue(Guid sessionID, string sourceTag, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            List<JobItem> items = null;

            ValidateSession(sessionID);
            
            try
            {
                Connection = DataServices.OpenConnection();
                JobSourceService engine = new JobSourceService(sessionID, Connection);

                items = engine.LoadJobQueue(sourceTag, fechaInicial, fechaFinal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;
        }

        /// <summary>
        /// Same as the tag overload, but filters by numeric source ID through fxJobQueueSearch.
        /// </summary>
        public List<JobItem> LoadJobQueue(Guid sessionID, int idJobOrigen, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            List<JobItem> items = null;

            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                JobSourceService engine = new JobSourceService(sessionID, Connection);

                items = engine.LoadJobQueue(idJobOrigen, fechaInicial, fechaFinal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;
        }

        /// <summary>
        /// Returns the source configurations linked to schedule idJobSchedule. Each one is read
        /// through the service's cache lookup, one per row of fxJobSchedulesLST.
        /// </summary>
        public List<JobSourceInfo> LoadJobBySchedule(Guid sessionID, int idJobSchedule)
        {
            List<JobSourceInfo> items = null;

            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                JobSourceService engine = new JobSourceService(sessionID, Connection);

                items = engine.LoadJobBySchedule(idJobSchedule);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return items;
        }
    }
}

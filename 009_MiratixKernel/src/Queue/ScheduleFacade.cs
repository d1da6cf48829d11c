/*
 * Exposes schedule operations to callers by session. LoadSchedules and UpdateReview open their own
 * connection and close it in finally. ReviewSchedule opens none: it builds the service from the
 * facade's current Connection and Transaction, then closes that Connection when done. Errors
 * inside the try go to HandlException.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Queue
{
	/// <summary>
	/// Implementa los métodos del Facade para JobSchedule.
	/// </summary>
	public class ScheduleFacade : CatalogFacade<ScheduleInfo, ScheduleService>
	{
		#region constructors

		/// <summary>
		/// Inicializa una nueva instancia de la clase <see cref="ScheduleFacade"/>.
		/// </summary>
		public ScheduleFacade()
			:base(new ScheduleService())
		{
		}

		#endregion
        #region methods

        /// <summary>
        /// Returns the service's verdict on whether schedule should run at fecha. It stays false
        /// when the check fails without an exception escaping.
        /// </summary>
        public bool ReviewSchedule(Guid sessionID, DateTimeOffset fecha, ScheduleInfo schedule)
        {
            ValidateSession(sessionID);

            bool programada = false;

            try
            {
                ScheduleService engine = new ScheduleService(sessionID, Connection, Transaction);

                programada = engine.ReviewSchedule(fecha, schedule);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return programada;
        }
   
        public List<ScheduleInfo> LoadSchedules(Guid sessionID)
        {
            ValidateSession(sessionID);
            // Unlike JobSourceFacade, items starts as an empty list, so a handled failure gives
            // callers an empty list rather than null.
            List<ScheduleInfo> items = new List<ScheduleInfo>();

            try
            {
                Connection = DataServices.OpenConnection();
                ScheduleService engine = new ScheduleService(sessionID, Connection, Transaction);

                items = engine.LoadSchedules();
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
        /// Records a review of schedule idSchedule at hora and returns the resulting
        /// ScheduleHistory. The result is null if the call fails and no exception escapes.
        /// </summary>
        public ScheduleHistory UpdateReview(Guid sessionID, int idSchedule, DateTimeOffset hora)
        {
            ValidateSession(sessionID);

            ScheduleHistory history = null;
            try
            {
                Connection = DataServices.OpenConnection();
                ScheduleService engine = new ScheduleService(sessionID, Connection, Transaction);

                history = engine.UpdateReview(idSchedule, hora);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return history;
        }

        #endregion
    }
}

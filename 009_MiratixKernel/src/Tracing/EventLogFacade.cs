/*
 * Reads and clears the database event log for a validated session. Both methods keep the
 * connection in the inherited Connection property, send failures to HandlException and close the
 * connection in finally.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Tracing
{
	public class EventLogFacade : Facade
	{

		public List<EventLogEntry> LoadLog(Guid sessionID, DateTimeOffset startDate, DateTimeOffset endDate, string source, int type)
		{
			List<EventLogEntry> entries = null;
			ValidateSession(sessionID);

			try
			{
				Connection = Miratix.Data.DataServices.OpenConnection();

				FunctionSQL function = new FunctionSQL("dbo", "fxEventLogSEL", Connection, Transaction);
				function.Parameters.Add("@FechaIni", DbType.DateTimeOffset).Value = startDate;
				function.Parameters.Add("@FechaFin", DbType.DateTimeOffset).Value = endDate;
				function.Parameters.Add("@Source", DbType.String).Value = source;
				function.Parameters.Add("@Type", DbType.Int32).Value = type;
				// Newest entries come first: rows are ordered by Date, then by Time within a day,
				// both descending.
				function.SortExpression = "[Date] DESC, [Time] DESC";

				DataTable table = function.GetTable();
				entries = table.ToList<EventLogEntry>();
			}
			catch (Exception ex)
			{
				// If HandlException returns instead of throwing, LoadLog returns null because
				// entries was never assigned.
				HandlException(new BusinessException("Error al cargar los registros del log de sistema.", ex));
			}
			finally
			{
				Miratix.Data.DataServices.CloseConnection(Connection);
			}

			return entries;
		}

		public void ClearLog(Guid sessionID)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = Miratix.Data.DataServices.OpenConnection();

				try
				{
					Transaction = Miratix.Data.DataServices.BeginTransaction(Connection);

					StoredProcedure proc = new StoredProcedure("dbo", "EventLogDEL", Connection, Transaction);
					proc.Execute();

					Transaction.Commit();
				}
				catch (Exception)
				{
					// Rolling back and then rethrowing leaves the log unchanged and still lets the
					// outer handler report the failure.
					Transaction.Rollback();
					throw;
				}
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				Miratix.Data.DataServices.CloseConnection(Connection);
			}
		}

	}
}

/*
 * Exposes calendar operations behind a session check, opening one database connection per call and
 * passing the work to a CalendarioService bound to that connection. Each method validates the
 * session first, then opens the connection and replaces the inherited Service with one tied to the
 * facade's Connection and Transaction. Each method also closes the connection in a finally block.
 * Only CrearCalendario begins and commits a transaction. Errors caught by the outer try go to the
 * inherited HandlException, so what the caller sees after a failure depends on that handler.
 */
using System;
using System.Collections.Generic;

using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Kernel.General
{
	public class CalendarioFacade: CatalogFacade<CalendarioInfo, CalendarioService>
	{
		/// <summary>
		/// The default service has an empty session and no connection; every method below swaps it
		/// for one tied to its own connection.
		/// </summary>
		public CalendarioFacade()
			: base(new CalendarioService())
		{ }

		/// <summary>
		/// Returns true only after the procedure ran and the transaction committed; if
		/// HandlException returns normally after a failure, the result stays false.
		/// </summary>
		public bool CrearCalendario(Guid SessionID, int IdCalendario, DateTime fechaIni, DateTime fechaFin, bool sabadoLaborable, bool domingoLaborable)
		{
			bool result = false;

			// Sits outside the try, so anything it throws bypasses HandlException and happens
			// before any connection is opened.
			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();

					Service = new CalendarioService(SessionID, Connection, Transaction);
					Service.CrearCalendario(IdCalendario, fechaIni, fechaFin, sabadoLaborable, domingoLaborable);

					Transaction.Commit();

					result = true;
				}
				catch (Exception)
				{
					// Rolling back undoes whatever the procedure wrote; the rethrow lets the outer
					// catch hand the error to HandlException while finally still closes the
					// connection.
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
				// Runs whether or not an exception occurred, including when OpenConnection itself
				// fails.
				DataServices.CloseConnection(Connection);
			}

			return result;
		}

		/// <summary>
		/// Returns null when a failure is handled without rethrowing, since result starts null and
		/// is only replaced by the service's list.
		/// </summary>
		public List<FechaItem> GetFechas(Guid SessionID, int IdCalendario)
		{
			List<FechaItem> result = null;

			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CalendarioService(SessionID, Connection, Transaction);
				result = Service.GetFechas(IdCalendario);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return result;
		}

		public List<FechaItem> GetDiasFestivos(Guid SessionID, int IdCalendario)
		{
			List<FechaItem> result = null;

			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CalendarioService(SessionID, Connection, Transaction);
				result = Service.GetDiasFestivos(IdCalendario);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return result;
		}

		public bool RemoveDiaFestivo(Guid SessionID, int IdCalendario, DateTime fecha)
		{
			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CalendarioService(SessionID, Connection, Transaction);
				Service.RemoveDiaFestivo(IdCalendario, fecha);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			// Control also reaches this line after a failure that HandlException handled, so true
			// does not by itself confirm the removal.
			return true;
		}

		/// <summary>
		/// No transaction is begun here; the service call runs directly on the opened connection.
		/// </summary>
		public bool AddDiaFestivo(Guid SessionID, int IdCalendario, DateTime fecha, string Notas, bool Habil)
		{
			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CalendarioService(SessionID, Connection, Transaction);
				Service.AddDiaFestivo(IdCalendario, fecha, Notas, Habil);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return true;
		}

		public List<FechaItem> GetDiasHabiles(Guid SessionID, int IdCalendario)
		{
			List<FechaItem> result = null;

			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CalendarioService(SessionID, Connection, Transaction);
				result = Service.GetDiasHabiles(IdCalendario);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return result;
		}

		/// <summary>
		/// Like AddDiaFestivo, it reports true whenever HandlException returns normally.
		/// </summary>
		public bool SetDiaHabil(Guid SessionID, int IdCalendario, DateTime Fecha, bool Habilitar)
		{
			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CalendarioService(SessionID, Connection, Transaction);
				Service.SetDiaHabil(IdCalendario, Fecha, Habilitar);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return true;
		}

		/// <summary>
		/// Returns nothing, so a failure is only visible through what HandlException does with it.
		/// </summary>
		public void SetFechaHabil(Guid SessionID, int IdCalendario, DateTime Fecha, DateTime FechaHabil)
		{
			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CalendarioService(SessionID, Connection, Transaction);
				Service.SetFechaHabil(IdCalendario, Fecha, FechaHabil);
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
		/// Same shape as SetFechaHabil, passing the statistics date for the given day instead.
		/// </summary>
		public void SetFechaEstadistica(Guid SessionID, int IdCalendario, DateTime Fecha, DateTime FechaEstadistica)
		{
			ValidateSession(SessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service = new CalendarioService(SessionID, Connection, Transaction);
				Service.SetFechaEstadistica(IdCalendario, Fecha, FechaEstadistica);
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
	}
}

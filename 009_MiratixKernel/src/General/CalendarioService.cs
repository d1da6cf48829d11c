/*
 * Runs the calendar's database work through stored procedures and SQL functions on the Connection
 * and Transaction its caller supplies, and extends the generic catalog service with the calendar's
 * name and date range. The service never opens, commits or rolls back anything itself, so the
 * calling facade decides whether several calls share a transaction. Creation and the three list
 * queries wrap failures in a BusinessException that keeps the original as inner exception. The
 * per-date setters let exceptions propagate unchanged.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Kernel.General
{
	public class CalendarioService : CatalogService<CalendarioInfo>
	{
		public void CrearCalendario(int idCalendario, DateTime fechaIni, DateTime fechaFin, bool sabadoLaborable, bool domingoLaborable)
		{
			try
			{
				// CalendarioCreate receives the range bounds, whether Saturdays and Sundays count
				// as workdays, and the current session user as @UserUpdate.
				StoredProcedure sp = new StoredProcedure("dbo", "CalendarioCreate", Connection, Transaction);

				sp.Parameters.Add("@IdCalendario", DbType.Int32).Value = idCalendario;
				sp.Parameters.Add("@FechaIni", DbType.Date).Value = fechaIni.ToShortDateString();
				sp.Parameters.Add("@FechaFin", DbType.Date).Value = fechaFin.ToShortDateString();
				sp.Parameters.Add("@SabadoLaborable", DbType.Boolean).Value = sabadoLaborable;
				sp.Parameters.Add("@DomingoLaborable", DbType.Boolean).Value = domingoLaborable;
				sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;

				sp.Execute();
			}
			catch (Exception ex)
			{
				// The inner exception keeps the underlying database error behind the user-facing
				// message.
				throw new BusinessException("Error al guardar el calendario", ex);
			}
		}

		public List<FechaItem> GetFechas(int IdCalendario)
		{
			List<FechaItem> lst = null;

			try
			{
				FunctionSQL fx = new FunctionSQL("dbo", "fxCalendarioFechasSEL", Connection, Transaction);

				fx.Parameters.Add("@IdCalendario", DbType.Int32).Value = IdCalendario;
				// GetTable runs the function and returns its rows; ToList then turns each row into
				// a FechaItem.
				DataTable table = fx.GetTable();

				lst = table.ToList<FechaItem>();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar las fechas del calendario", ex);
			}

			return lst;
		}

		public List<FechaItem> GetDiasFestivos(int IdCalendario)
		{
			List<FechaItem> lst = null;

			try
			{
				FunctionSQL fx = new FunctionSQL("dbo", "fxDiasFestivosList", Connection, Transaction);

				fx.Parameters.Add("@idCalendario", DbType.Int32).Value = IdCalendario;
				DataTable table = fx.GetTable();

				lst = table.ToList<FechaItem>();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar los dias festivos", ex);
			}

			return lst;
		}

		public List<FechaItem> GetDiasHabiles(int IdCalendario)
		{
			List<FechaItem> lst = null;

			try
			{
				FunctionSQL fx = new FunctionSQL("dbo", "fxDiasHabilesList", Connection, Transaction);

				fx.Parameters.Add("@idCalendario", DbType.Int32).Value = IdCalendario;
				DataTable table = fx.GetTable();

				lst = table.ToList<FechaItem>();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar los dias hábiles", ex);
			}

			return lst;
		}

		/// <summary>
		/// Unlike the list queries, this and the setters below have no try/catch, so database
		/// errors reach the facade without a BusinessException wrapper.
		/// </summary>
		public void AddDiaFestivo(int IdCalendario, DateTime Fecha, string Notas, bool Habil)
		{
			StoredProcedure sp = new StoredProcedure("dbo", "DiaFestivoHabilitar", Connection, Transaction);

			sp.Parameters.Add("@IdCalendario", DbType.Int32).Value = IdCalendario;
			sp.Parameters.Add("@Fecha", DbType.Date).Value = Fecha.ToShortDateString();
			sp.Parameters.Add("@Notas", DbType.String).Value = Notas;
			sp.Parameters.Add("@Habil", DbType.Boolean).Value = Habil;

			sp.Execute();
		}

		public void RemoveDiaFestivo(int IdCalendario, DateTime Fecha)
		{
			StoredProcedure sp = new StoredProcedure("dbo", "DiaFestivoDesHabilitar", Connection, Transaction);

			sp.Parameters.Add("@IdCalendario", DbType.Int32).Value = IdCalendario;
			sp.Parameters.Add("@Fecha", DbType.Date).Value = Fecha.ToShortDateString();

			sp.Execute();
		}

		public void SetDiaHabil(int IdCalendario, DateTime Fecha, bool Habilitar)
		{
			StoredProcedure sp = new StoredProcedure("dbo", "DiaHabilSet", Connection, Transaction);

			sp.Parameters.Add("@IdCalendario", DbType.Int32).Value = IdCalendario;
			sp.Parameters.Add("@Fecha", DbType.Date).Value = Fecha.ToShortDateString();
			sp.Parameters.Add("@Habilitar", DbType.Boolean).Value = Habilitar;

			sp.Execute();
		}

		/// <summary>
		/// The target day is sent date-only as a short date string, while FechaHabil keeps its time
		/// of day as a DbType.DateTime value.
		/// </summary>
		public void SetFechaHabil(int IdCalendario, DateTime Fecha, DateTime FechaHabil)
		{
			StoredProcedure sp = new StoredProcedure("dbo", "FechaHabilSet", Connection, Transaction);

			sp.Parameters.Add("@IdCalendario", DbType.Int32).Value = IdCalendario;
			sp.Parameters.Add("@Fecha", DbType.Date).Value = Fecha.ToShortDateString();
			sp.Parameters.Add("@FechaHabil", DbType.DateTime).Value = FechaHabil;

			sp.Execute();
		}

		public void SetFechaEstadistica(int IdCalendario, DateTime Fecha, DateTime FechaEstadistica)
		{
			StoredProcedure sp = new StoredProcedure("dbo", "FechaEstadisticaSet", Connection, Transaction);

			sp.Parameters.Add("@IdCalendario", DbType.Int32).Value = IdCalendario;
			sp.Parameters.Add("@Fecha", DbType.Date).Value = Fecha.ToShortDateString();
			sp.Parameters.Add("@FechaEstadistica", DbType.DateTime).Value = FechaEstadistica;

			sp.Execute();
		}


		#region constructor

		/// <summary>
		/// All constructors funnel here, passing schema dbo and table Calendarios to the base
		/// catalog service.
		/// </summary>
		public CalendarioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base("dbo", "Calendarios", sessionID)
		{
			Connection = connection;
			Transaction = transaction;
		}

		public CalendarioService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
		public CalendarioService(Guid sessionID): this(sessionID, null) {}
		
		/// <summary>
		/// Used by the facade's constructor as its default service, with an empty session and no
		/// connection.
		/// </summary>
		internal CalendarioService() : this(Guid.Empty) {}

		#endregion constructor
		
		/// <summary>
		/// ItemInfo is read only after base.GetDetail returns; the DateTime casts throw
		/// InvalidCastException if FechaIni or FechaFin comes back as DBNull.
		/// </summary>
		public override void GetDetail(int idCalendario, CalendarioInfo calendario, bool checkStatus)
		{
			base.GetDetail(idCalendario, calendario, checkStatus);
			
			calendario.Nombre = ItemInfo["Nombre"].ToString();
			calendario.FechaIni = (DateTime)ItemInfo["FechaIni"];
			calendario.FechaFin = (DateTime)ItemInfo["FechaFin"];
		}

		public override CalendarioInfo Update(CalendarioInfo calendario)
		{
			SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = calendario.Nombre;

			return base.Update(calendario);
		}

		protected override bool ValidateInfo(CalendarioInfo calendario)
		{
			// A new CalendarioInfo starts with an empty Nombre, so it fails this check until a
			// name is assigned.
			if (calendario.Nombre == string.Empty) throw new BusinessException("El nombre del calendario no puede estar vacío.");

			return base.ValidateInfo(calendario);
		}
		
		/// <summary>
		/// The new instance has an empty Nombre and both dates at DateTime.MinValue.
		/// </summary>
		public override CalendarioInfo Create()
		{
			return new CalendarioInfo();
		}
	}
}

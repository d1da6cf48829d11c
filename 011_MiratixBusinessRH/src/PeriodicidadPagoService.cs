/*
 * Reads and writes a pay periodicity, its periods and each period's days through RH functions and
 * stored procedures, all on the service's Connection and Transaction. GetDetail loads the header
 * through the base class, then the periods, and for each period its days. Update saves the header
 * first, then applies each period's State, saving its days as part of the period, reloads the
 * periods and clears the cache. Errors that are already BusinessException are rethrown; all others
 * are wrapped with a Spanish message.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Business.RH
{
	public class PeriodicidadPagoService : CatalogService<PeriodicidadPagoInfo>
	{
		/// <summary>
		/// Returns the table from RH.fxPeriodicidadPagoCBO; any failure is wrapped.
		/// </summary>
		public DataTable LoadCBO()
		{
			try
			{
				return new FunctionSQL("RH", "fxPeriodicidadPagoCBO", Connection, Transaction).GetTable();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Ocurrió un problema la consultar los periodos de pago", ex);
			}
		}

		/// <summary>
		/// Maps the rows to PeriodoItem objects, then runs one day query per period. A periodicity
		/// with 24 periods costs 25 database calls.
		/// </summary>
		public List<PeriodoItem> GetPeriodos(int idPeriodicidadPago)
		{
			try
			{
				var functionSQL = new FunctionSQL("RH", "fxPeriodicidadPagoPeriodosLST", Connection, Transaction);
				functionSQL.Parameters.Add("@IdPeriodicidadPago", DbType.Int32).Value = idPeriodicidadPago;
				var table = functionSQL.GetTable();
				var periodos = DataTableUtils.ToList<PeriodoItem>(table);
				periodos.ForEach(p =>
				{
					p.PeriodoDias = GetPeriodosDias(p.ID);
				});
				return periodos;
			}
			catch (BusinessException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al consultar los periodos de pago", ex);
			}
		}

		/// <summary>
		/// Saves one period, then its days, on the service's connection and transaction. The period
		/// must be saved first because its days need the ID that comes back from it.
		/// </summary>
		public void UpdatePeriodo(int idPeriodicidadPago, PeriodoItem periodo)
		{
			try
			{
				var storedProcedure = new StoredProcedure("RH", "PeriodicidadPagoPeriodosUPD", base.Connection, base.Transaction);
				// @ID is sent in and read back, so the ID the procedure returns replaces the one
				// on the object.
				storedProcedure.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = periodo.ID;
				storedProcedure.Parameters.Add("@IdPeriodicidadPago", DbType.Int32).Value = idPeriodicidadPago;
				storedProcedure.Parameters.Add("@Codigo", DbType.String).Value = periodo.Codigo;
				storedProcedure.Parameters.Add("@Nombre", DbType.String).Value = periodo.Nombre;
				// .Date drops the time of day: a value at 18:30 is sent as midnight of the same
				// day. All four dates are treated this way.
				storedProcedure.Parameters.Add("@FechaIniPago", DbType.DateTime).Value = periodo.FechaIniPago.Date;
				storedProcedure.Parameters.Add("@FechaFinPago", DbType.DateTime).Value = periodo.FechaFinPago.Date;
				storedProcedure.Parameters.Add("@FechaIniIncidencia", DbType.DateTime).Value = periodo.FechaIniIncidencia.Date;
				storedProcedure.Parameters.Add("@FechaFinIncidencia", DbType.DateTime).Value = periodo.FechaFinIncidencia.Date;
				storedProcedure.Execute();
				// The days saved next use periodo.ID, so this assignment must happen before the
				// loop below.
				periodo.ID = (int)storedProcedure.Parameters["@ID"].Value;
                // Days marked "DELETED" are removed; every other day is saved whatever its State.
                periodo.PeriodoDias.ForEach((PeriodoDiaItem periodoDia) =>
                {
                    if (periodoDia.State == "DELETED")
                        DeletePeriodoDia(periodoDia.ID);
                    else
                        UpdatePeriodoDia(periodo.ID, periodoDia);
                });
			}
			catch (BusinessException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al actualizar los periodos de tiempo", ex);
			}
		}

		/// <summary>
		/// Deletes one period by ID. No day rows are deleted from here.
		/// </summary>
		public void DeletePerodo(int identity)
		{
			try
			{
				var storedProcedure = new StoredProcedure("RH", "PeriodicidadPagoPeriodosDEL", base.Connection, base.Transaction);
				storedProcedure.Parameters.Add("@ID", DbType.Int32).Value = identity;
				storedProcedure.Execute();
			}
			catch (BusinessException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al eliminar el periodo", ex);
			}
		}

		/// <summary>
		/// Maps the rows of RH.fxPeriodicidadPagoPeriodosDiasLST for one period to PeriodoDiaItem
		/// objects.
		/// </summary>
		public List<PeriodoDiaItem> GetPeriodosDias(int idPeriodicidadPagoPeriodo)
		{
			try
			{
				var functionSQL = new FunctionSQL("RH", "fxPeriodicidadPagoPeriodosDiasLST", Connection, Transaction);
				functionSQL.Parameters.Add("@IdPeriodicidadPagoPeriodo", DbType.Int32).Value = idPeriodicidadPagoPeriodo;
				var table = functionSQL.GetTable();
				return DataTableUtils.ToList<PeriodoDiaItem>(table);
			}
			catch (BusinessException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al consultar los días del periodo de pago", ex);
			}
		}

		/// <summary>
		/// Saves one day under the given period. The ID the procedure returns replaces
		/// periodoDia.ID, and FechaIncidencia is sent without its time of day.
		/// </summary>
		public void UpdatePeriodoDia(int idPeriodicidadPagoPeriodo, PeriodoDiaItem periodoDia)
		{
			try
			{
				var storedProcedure = new StoredProcedure("RH", "PeriodicidadPagoPeriodosDiasUPD", base.Connection, base.Transaction);
				storedProcedure.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = periodoDia.ID;
				storedProcedure.Parameters.Add("@IdPeriodicidadPagoPeriodo", DbType.Int32).Value = idPeriodicidadPagoPeriodo;
				storedProcedure.Parameters.Add("@FechaIncidencia", DbType.DateTime).Value = periodoDia.FechaIncidencia.Date;
				storedProcedure.Parameters.Add("@Feriado", DbType.Boolean).Value = periodoDia.Feriado;
				storedProcedure.Parameters.Add("@FormaPago", DbType.Int32).Value = periodoDia.FormaPago;
				storedProcedure.Execute();
				periodoDia.ID = (int)storedProcedure.Parameters["@ID"].Value;
			}
			catch (BusinessException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				// Uses the same message as UpdatePeriodo, so the inner exception is what tells a
				// day failure from a period failure.
				throw new BusinessException("Error al actualizar los periodos de tiempo", ex);
			}
		}

		/// <summary>
		/// Deletes one day by ID.
		/// </summary>
		public void DeletePeriodoDia(int identity)
		{
			try
			{
				var storedProcedure = new StoredProcedure("RH", "PeriodicidadPagoPeriodosDiasDEL", base.Connection, base.Transaction);
				storedProcedure.Parameters.Add("@ID", DbType.Int32).Value = identity;
				storedProcedure.Execute();
			}
			catch (BusinessException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				// Shares its message with period deletion.
				throw new BusinessException("Error al eliminar el periodo", ex);
			}
		}

		/// <summary>
		/// Counts the days of the pay period, both pay dates included, and ignores idEmpleado; 1 to
		/// 15 of the month gives 15.
		/// </summary>
		public int GetAsistenciasEmpleado(int idEmpleado, PeriodoItem periodo)
		{
			try
			{
				// The cast truncates TotalDays: if FechaFinPago has a later time of day than
				// FechaIniPago, the fraction is dropped. If the end is one day before the start,
				// the result is -1 + 1 = 0.
				var diferenciaFechas = periodo.FechaFinPago - periodo.FechaIniPago;
				return (int)diferenciaFechas.TotalDays + 1;
			}
			catch (BusinessException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al consultar las asistencias del empleado", ex);
			}
		}

        /// <summary>
        /// Every constructor ends here with schema "RH" and table "PeriodicidadPago"; Connection
        /// and Transaction may be null.
        /// </summary>
        public PeriodicidadPagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
          : base("RH", "PeriodicidadPago", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public PeriodicidadPagoService(Guid sessionID, IDbConnection connection)
          : this(sessionID, connection, null)
        {
        }

        public PeriodicidadPagoService(Guid sessionID)
          : this(sessionID, null)
        {
        }

        /// <summary>
        /// Used by PeriodicidadPagoFacade's base constructor, with no session and no connection.
        /// </summary>
        internal PeriodicidadPagoService()
          : this(Guid.Empty)
        {
        }

        /// <summary>
        /// base.GetDetail fills ItemInfo first. Nombre and Descripcion turn DBNull into empty
        /// strings, while Dias throws on DBNull. Periodos is then replaced by a fresh load with
        /// days, whatever the object held before.
        /// </summary>
        public override void GetDetail(int idPeriodicidadPago, PeriodicidadPagoInfo periodicidadPago, bool checkStatus = false)
        {
            base.GetDetail(idPeriodicidadPago, periodicidadPago, checkStatus);
            periodicidadPago.Nombre = this.ItemInfo["Nombre"].ToString();
            periodicidadPago.Descripcion = this.ItemInfo["Descripcion"].ToString();
            periodicidadPago.Dias = (int)this.ItemInfo["Dias"];
            periodicidadPago.Periodos = this.GetPeriodos(idPeriodicidadPago);
        }

        /// <summary>
        /// Header parameters must be added before base.Update runs SPUpdate. The periods are
        /// written afterwards, so each period is linked to the Identity the base update returns,
        /// which also covers a record that is being created.
        /// </summary>
        public override PeriodicidadPagoInfo Update(PeriodicidadPagoInfo periodicidadPago)
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = periodicidadPago.Nombre;
            this.SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = periodicidadPago.Descripcion;
            this.SPUpdate.Parameters.Add("@Dias", DbType.Int32).Value = periodicidadPago.Dias;
            PeriodicidadPagoInfo periodicidadPagoActualizado = base.Update(periodicidadPago);
            // Walks the caller's list, not the returned object's. States are compared as exact
            // strings: "DELETED" deletes and "UNCHANGED" skips. Any other value, including null or
            // another casing, saves the period and all its days.
            periodicidadPago.Periodos.ForEach(periodo =>
            {
                if (periodo.State == "DELETED")
                    this.DeletePerodo(periodo.ID);
                else if (!(periodo.State == "UNCHANGED"))
                    this.UpdatePeriodo(periodicidadPagoActualizado.Identity, periodo);
            });
            // Reloading gives the caller the IDs assigned by the procedures and drops deleted
            // periods. The cache entry for this Identity is cleared only once all writes are done.
            periodicidadPagoActualizado.Periodos = this.GetPeriodos(periodicidadPagoActualizado.Identity);
            this.ClearCache(periodicidadPagoActualizado.Identity);
            return periodicidadPagoActualizado;
        }

        /// <summary>
        /// Adds no checks of its own beyond the base validation.
        /// </summary>
        protected override bool ValidateInfo(PeriodicidadPagoInfo periodicidadPago)
        {
            return base.ValidateInfo(periodicidadPago);
        }

        public override PeriodicidadPagoInfo Create()
        {
            return new PeriodicidadPagoInfo();
        }
    }
}

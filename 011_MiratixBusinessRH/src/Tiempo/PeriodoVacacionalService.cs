/*
 * Reads, creates and updates employee vacation periods through RH stored procedures and SQL
 * functions, using the Connection and Transaction given to the base Service by the constructors.
 * Obtener reads the period for an employee and vacation range, then attaches the matching
 * RangoVacacionalInfo from the server cache entry "RangosVacacionales", which
 * LoadRangosVacacionales fills for one day on a miss. Generar by range calls Obtener and then
 * Update when the period has no ID yet or regeneration is asked for. Generar by dates repeats that
 * for every range and period the two date functions return. Afectar and GetDetail work on an
 * already stored period by its ID.
 */
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Miratix.Business.RH.Tiempo
{
    public class PeriodoVacacionalService:Service
    {
        /// <summary>
        /// Only the first row of the procedure's result is used. An empty result raises a
        /// BusinessException instead of returning an empty period.
        /// </summary>
        public PeriodoVacacionalInfo Obtener(int IdEmpleado, int IdRangoVacacional)
        {
            try
            {
                StoredProcedure spPeriodoVacacional = new StoredProcedure("RH",
                                                    "PeriodosVacacionalesEmpleado", Connection, Transaction);
                spPeriodoVacacional.Parameters.Add("@IdEmpleado", DbType.Int32).Value = IdEmpleado;
                spPeriodoVacacional.Parameters.Add("@IdRangoVacacional", DbType.Int32).Value = IdRangoVacacional;
                DataTable dtPeriodoVacacional = spPeriodoVacacional.GetTable();

                if (dtPeriodoVacacional.Rows.Count == 0)
                    throw new BusinessException(
                        $"No se pudo relacionar al empleado con algun rango de vacaciones. Es posible que el empleado no tenga una clase de nomina");

                PeriodoVacacionalInfo periodo = DataTableUtils.ToList<PeriodoVacacionalInfo>(dtPeriodoVacacional)[0];
                List<RangoVacacionalInfo> ListaRangos = new List<RangoVacacionalInfo>();
                // On a cache miss, LoadRangosVacacionales both queries the ranges and stores them
                // in the cache, so later calls skip the query.
                if (Server.Cache.Contains("RangosVacacionales"))
                    ListaRangos = (List<RangoVacacionalInfo>)Server.Cache.GetItem("RangosVacacionales");
                else
                    ListaRangos = LoadRangosVacacionales(0);
                // Find returns null when no cached range has this ID, leaving RangoVacacional
                // null. Update then cannot read the range ID.
                periodo.RangoVacacional = ListaRangos.Find(rango => rango.ID == IdRangoVacacional);
                return periodo;
            }
            catch(BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el periodo vacacional", ex);
            }
        }
        /// <summary>
        /// The first loop's results are discarded; it only generates a period for each range that
        /// falls in the dates. It runs before the second query, so periods it stores can appear in
        /// that query's result. Only the second query's rows are returned.
        /// </summary>
        public List<PeriodoVacacionalInfo> Generar(int IdEmpleado, DateTime FechaIni, DateTime FechaFin, Boolean Regenerar, Boolean Manual)
        {
            List<PeriodoVacacionalInfo> ListaPeriodos = new List<PeriodoVacacionalInfo>();

            DataTable dtTrabajos = GetRangoVacacionalPorFechas(IdEmpleado, FechaIni, FechaFin);
            foreach (DataRow dr in dtTrabajos.Rows)
            {
                PeriodoVacacionalInfo periodo = Generar(IdEmpleado, (int)dr["IdRangoVacacional"], Regenerar, Manual);
            }

            DataTable dtVacaciones = GetPeriodosVacacionalesPorFechas(IdEmpleado, FechaIni, FechaFin);
            // Raised when the second query is empty, even if the first loop generated periods.
            if (dtVacaciones.Rows.Count == 0)
                throw new BusinessException("No existe un periodo vacacional para este empleado en esas fechas");
            foreach (DataRow dr in dtVacaciones.Rows)
            {
                // A DBNull or non-integer IdRangoVacacional value makes this cast throw.
                PeriodoVacacionalInfo periodo = Generar(IdEmpleado, (int)dr["IdRangoVacacional"], Regenerar, Manual);
                ListaPeriodos.Add(periodo);
            }
            return ListaPeriodos;
        }
        public PeriodoVacacionalInfo Generar(int IdEmpleado, int IdRangoVacacional, Boolean Regenerar, Boolean Manual)
        {
            PeriodoVacacionalInfo Periodo = new PeriodoVacacionalInfo();
            try
            {
                Periodo = Obtener(IdEmpleado, IdRangoVacacional);
                // An ID of 0 means the period is not stored yet. For example, ID 0 with Regenerar
                // false is saved, while ID 5 with Regenerar false is returned as read. The single
                // | evaluates both operands, which makes no difference for these two booleans.
                if ((Periodo.ID == 0) | Regenerar)
                    Periodo = Update(Periodo);
            }
            catch (Exception ex)
            {
                // Every failure is wrapped here, including the BusinessException from Obtener, so
                // its message ends up in InnerException.
                throw new BusinessException("Error al generar el periodo vacacional", ex);
            }
            return Periodo;
        }
        public DataTable GetRangoVacacionalPorFechas(int IdEmpleado, DateTime FechaIni, DateTime FechaFin)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL Funcion = new FunctionSQL("RH", "fxRangoVacacionalByFechas", Connection, Transaction);
                Funcion.Parameters.Add("@IdEmpleado", DbType.Int32).Value = IdEmpleado;
                // Both dates are sent as short date text, which drops the time of day and follows
                // the current culture's short date pattern.
                Funcion.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni.ToShortDateString();
                Funcion.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin.ToShortDateString();
                dt = Funcion.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de rangos vacacionales implicados en las fechas.", ex);
            }
            return dt;
        }
        public DataTable GetPeriodosVacacionalesPorFechas(int IdEmpleado, DateTime FechaIni, DateTime FechaFin)
        {
            DataTable dt = new DataTable();
            try
            {
                FunctionSQL Funcion = new FunctionSQL("RH", "fxPeriodosVacacionalesByFechas", Connection, Transaction);
                Funcion.Parameters.Add("@IdEmpleado", DbType.Int32).Value = IdEmpleado;
                Funcion.Parameters.Add("@FechaIni", DbType.DateTime).Value = FechaIni.ToShortDateString();
                Funcion.Parameters.Add("@FechaFin", DbType.DateTime).Value = FechaFin.ToShortDateString();
                dt = Funcion.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de periodos vacacionales implicados en las fechas.", ex);
            }
            return dt;
        }
        /// <summary>
        /// The result is cached under a key that does not include IdEmpresa, so callers reading the
        /// cache get whichever list was loaded last.
        /// </summary>
        public List<RangoVacacionalInfo> LoadRangosVacacionales(int IdEmpresa)
        {
            List<RangoVacacionalInfo> List = new List<RangoVacacionalInfo>();
            try
            {
                FunctionSQL Funcion = new FunctionSQL("RH", "fxRangosVacacionalesList", Connection, Transaction);
                Funcion.Parameters.Add("@IdEmpresa", DbType.Int32).Value = IdEmpresa;
                DataTable dt = Funcion.GetTable();
                List = DataTableUtils.ToList<RangoVacacionalInfo>(dt);
                // The entry lives for one day, so range changes made in the database during that
                // time are not seen by Obtener or GetDetail.
                Server.Cache.Add("RangosVacacionales", List, TimeSpan.FromDays(1));
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de prangos vacacionales.", ex);
            }
            return List;
        }

        /// <summary>
        /// Applies the authorized days to a stored period through PeriodosVacacionalesAfectar.
        /// Errors reach the caller without being wrapped.
        /// </summary>
        public void Afectar(int IdPeriodoVacacional, int DiasAutorizados)
        {
            try
            {
                StoredProcedure spAfectar = new StoredProcedure("RH",
                                                    "PeriodosVacacionalesAfectar", Connection, Transaction);
                spAfectar.Parameters.Add("@IdPeriodoVacacional", DbType.Int32).Value = IdPeriodoVacacional;
                spAfectar.Parameters.Add("@DiasAutorizados", DbType.Int32).Value = DiasAutorizados;
                spAfectar.Execute();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The other two constructors chain here and pass null for the connection and transaction
        /// they omit.
        /// </summary>
        public PeriodoVacacionalService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction)
        {
        }

        public PeriodoVacacionalService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public PeriodoVacacionalService(Guid sessionID) : this(sessionID, null, null)
        {
        }

        public PeriodoVacacionalInfo Update(PeriodoVacacionalInfo Periodo)
        {
            StoredProcedure Sp = new StoredProcedure("RH", "PeriodosVacacionalesUPD", Connection, Transaction);
            Sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = Periodo.ID;
            Sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = Periodo.IdEmpleado;
            Sp.Parameters.Add("@IdRangoVacacional", DbType.Int32).Value = Periodo.RangoVacacional.ID;
            Sp.Parameters.Add("@DiasDisfrute", DbType.Int32).Value = Periodo.DiasDisfrute;
            Sp.Parameters.Add("@FechaMin", DbType.DateTime).Value = Periodo.FechaMin;
            Sp.Parameters.Add("@FechaMax", DbType.DateTime).Value = Periodo.FechaMax;
            Sp.Execute();
            Periodo.ID = (int)Sp.Parameters["@ID"].Value;
            return Periodo;
        }

        /// <summary>
        /// The current session user's identity is sent along with the period ID.
        /// </summary>
        public PeriodoVacacionalInfo GetDetail(int identity)
        {
            FunctionSQL Funcion = new FunctionSQL("RH", "fxPeriodosVacacionalesSEL", Connection, Transaction);
            Funcion.Parameters.Add("@ID", DbType.Int32).Value = identity;
            Funcion.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            DataTable dtCurso = Funcion.GetTable();

            if (dtCurso.Rows.Count == 0)
                throw new BusinessException("No se encontró un perido vacacional con el identificador " + identity);

            // Single throws if the function returns more than one row; zero rows were already
            // rejected above.
            PeriodoVacacionalInfo Periodo = DataTableUtils.ToList<PeriodoVacacionalInfo>(dtCurso).Single();

            // The ID is overwritten with the requested identity, whatever the mapped row held.
            Periodo.ID = identity;

            List<RangoVacacionalInfo> ListaRangos = new List<RangoVacacionalInfo>();
            if (Server.Cache.Contains("RangosVacacionales"))
                ListaRangos = (List<RangoVacacionalInfo>)Server.Cache.GetItem("RangosVacacionales");
            else
                ListaRangos = LoadRangosVacacionales(0);
            // Unlike Obtener, the range is matched on the period's own IdRangoVacacional rather
            // than on an argument.
            Periodo.RangoVacacional = ListaRangos.Find(rango => rango.ID == Periodo.IdRangoVacacional);

            return Periodo;
        }
    }
}

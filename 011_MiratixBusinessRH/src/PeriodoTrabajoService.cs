/*
 * Builds, stores and reads each employee's daily work period, and answers working-day questions
 * through database functions and stored procedures. Generar is the core path. It looks for an
 * existing period for the date and employee, and when asked to regenerate it archives and deletes
 * that period first. It then resolves the turn, cycle and schedule, derives entry, exit and meal
 * times and the working minutes, and saves through Update. Every helper service is created with
 * this service's SessionID, Connection and Transaction, so all reads and writes share one
 * connection and transaction. UpdatePeriodoTurnoHorario applies a batch of edited periods by
 * calling Delete or Generar for each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    public class PeriodoTrabajoService : Service
    {
        /// <summary>
        /// Returns the stored period for the date and employee, and builds and saves a new one when
        /// there is none or when regenerar is true. With idTurno 0 and idHorario 0, the employee's
        /// own turn is used. With idTurno 0 and an idHorario given, no turn is loaded, so IdTurno
        /// is saved as 0 and the schedule comes straight from idHorario.
        /// </summary>
        public PeriodoTrabajoInfo Generar(DateTime fecha, int idEmpleado, int idTurno, int idHorario = 0, 
            bool regenerar = false, bool manual = false, string origen = "")
        {
            try
            {
                PeriodoTrabajoInfo periodo = this.GetPeriodoTrabajoEmpleado(fecha, idEmpleado, idTurno);

                // Regeneration saves the history before deleting, while periodo.ID still names the
                // stored row. Clearing periodo then sends control into the build branch below.
                if (periodo != null && regenerar)
                {
                    this.GuardarHistorial(periodo.ID, origen);
                    this.Delete(periodo.ID);
                    periodo = null;
                };

                if(periodo == null)
                {
                    EmpleadoService empleadoService = new EmpleadoService(this.SessionID, this.Connection, this.Transaction);
                    EmpleadoInfo empleado = empleadoService.GetDetailFromCache(idEmpleado);

                    TurnoService turnoService = new TurnoService(this.SessionID, this.Connection, this.Transaction);
                    TurnoInfo turno = null;                    
                    
                    if (idTurno == 0)
                    {
                        if (idHorario == 0)
                            turno = turnoService.GetDetailFromCache(empleado.IdTurno);
                    }
                    else
                    {
                        turno = turnoService.GetDetailFromCache(idTurno);
                    };

                    // periodo is always null at this point, so a new instance is created each
                    // time.
                    periodo = periodo ?? new PeriodoTrabajoInfo();
                    periodo.IdEmpleado = empleado.Identity;
                    periodo.IdTurno = turno?.Identity ?? 0;
                    periodo.Fecha = fecha.Date;

                    CicloLaboralInfo cicloLaboral = null;
                    HorarioInfo horario = null;
                    TurnoHorarioItem turnoHorario = null;

                    var horarioService = new HorarioService(this.SessionID, this.Connection, this.Transaction);

                    // Without an explicit schedule, the schedule comes from the turn's cycle
                    // table. This branch reads turno.Tipo and turno.Horarios, so it needs a loaded
                    // turn.
                    if (idHorario == 0)
                    {
                        // The calendar type follows the turn type: "S" gives Semanal, "M" gives
                        // Mensual, and any other value gives Personalizado.
                        TipoCalendario tipoCalendario = TipoCalendario.Personalizado;

                        if (turno.Tipo == "S")
                            tipoCalendario = TipoCalendario.Semanal;
                        else if (turno.Tipo == "M")
                            tipoCalendario = TipoCalendario.Mensual;

                        CalendarioLaboral calendario = new CalendarioLaboral(tipoCalendario);

                        // Each distinct Ciclo becomes one calendar cycle, sized by how many
                        // Horarios entries carry that cycle number. For example, entries for
                        // cycles 1,1,1,2,2 yield cycle 1 with 3 days and cycle 2 with 2 days.
                        var ciclos = turno.Horarios.GroupBy(h => h.Ciclo).Select(group => new { Ciclo = group.Key, Dias = group.Count() });

                        foreach (var c in ciclos)
                        {
                            calendario.AddCicloDetail(c.Ciclo, c.Dias, c.Ciclo);
                        };

                        cicloLaboral = calendario.GetCiclo(fecha);

                        // Weekly turns match Dia against DayOfWeek plus 1, so Sunday is 1 and
                        // Saturday is 7; a Wednesday gives 3+1 = 4. Other turn types match the day
                        // of the month. When no entry matches, turnoHorario stays null and no
                        // schedule is set.
                        turnoHorario = turno.Horarios.Where(h => h.Ciclo == cicloLaboral.NumCiclo &&
                                                                 h.Dia == (turno.Tipo == "S" ? (int)fecha.DayOfWeek + 1 : fecha.Day)).FirstOrDefault();

                        if (turnoHorario != null && turnoHorario.IdHorario > 0)
                            horario = horarioService.GetDetailFromCache(turnoHorario.IdHorario);
                    }
                    else
                    {
                        horario = horarioService.GetDetailFromCache(idHorario);
                    }

                    // Ciclo and Dia are saved as 0 when no cycle or turn entry was resolved, which
                    // includes the explicit-schedule path.
                    periodo.Ciclo = cicloLaboral?.NumCiclo ?? 0;
                    periodo.Dia = turnoHorario?.Dia ?? 0;
                    periodo.Manual = manual;

                    if (horario != null)
                    {
                        periodo.IdHorario = horario.Identity;
                        periodo.Entrada = DateTimeHelper.GetDateTime(fecha, horario.HoraEntrada, false);
                        periodo.MinEntrada = horario.ToleranciaAntesEntrada;
                        periodo.MaxEntrada = horario.ToleranciaFalta;

                        periodo.Salida = DateTimeHelper.GetDateTime(fecha, horario.HoraSalida, false);
                        periodo.MinSalida = horario.ToleranciaAntesSalida;
                        periodo.MaxSalida = horario.ToleranciaDespuesSalida;

                        periodo.Comida = DateTimeHelper.GetDateTime(fecha, horario.HoraComida, false);
                        periodo.TiempoComida = horario.DuracionComida;
                        periodo.MaxComida = horario.ToleranciaComida;

                        periodo.Retardo = horario.ToleranciaRetardo;
                        periodo.Falta = horario.ToleranciaFalta;

                        // This is the default working time, Jornada times 60 (for example 8 gives
                        // 480). It stays in place for "L" schedules and for schedules that do not
                        // evaluate the exit; only the fully evaluated branch below replaces it.
                        periodo.TiempoLaboral = horario.Jornada * 60;
                        periodo.TipoHorario = horario.TipoHorario;
                        periodo.TipoEvaluacion = horario.TipoEvaluacion;

                        // "L" schedules keep no fixed entry or exit, so every entry and exit field
                        // is cleared and saved as database null by Update.
                        if (horario.TipoHorario == "L")
                        {
                            periodo.Entrada = null;
                            periodo.MinEntrada = null;
                            periodo.MaxEntrada = null;
                            periodo.Salida = null;
                            periodo.MinSalida = null;
                            periodo.MaxSalida = null;
                        }
                        else if (horario.TipoEvaluacion == "NO_EVALUAR_SALIDA" || horario.TipoEvaluacion == "EVALUAR_CON_ENTRADA")
                        {
                            periodo.Salida = null;
                            periodo.MinSalida = null;
                            periodo.MaxSalida = null;
                        }
                        else
                        {
                            // A shift that crosses midnight gets its exit moved to the next day.
                            // For example, entry 22:00 and exit 06:00 become 22:00 and 06:00 the
                            // following day. An exit equal to the entry is treated as a 24-hour
                            // span.
                            if (periodo.Entrada >= periodo.Salida)
                                periodo.Salida = periodo.Salida.Value.AddDays(1);

                            // A meal time earlier than the entry belongs to the next day of an
                            // overnight shift, for example a 02:00 meal in a 22:00 shift.
                            if (periodo.Entrada > periodo.Comida)
                                periodo.Comida = periodo.Comida.Value.AddDays(1);

                            double tiempoLaboral = 0;

                            // The counted window is narrowed at both ends: it ends
                            // ToleranciaAntesSalida minutes before the exit and starts
                            // ToleranciaFalta minutes after the entry.
                            DateTime salida = periodo.Salida.Value.AddMinutes(horario.ToleranciaAntesSalida * -1);
                            DateTime entrada = periodo.Entrada.Value.AddMinutes(horario.ToleranciaFalta);

                            // When the meal falls inside the unadjusted entry-to-exit span, the
                            // counted time excludes the meal duration plus its tolerance. Example:
                            // entry 09:00, exit 18:00, meal 14:00 lasting 60 with tolerance 10,
                            // exit tolerance 5, absence tolerance 15. The window runs 09:15 to
                            // 17:55, so the total is (17:55−15:10) + (14:00−09:15) = 165 + 285 =
                            // 450 minutes.
                            if (horario.DuracionComida > 0 && periodo.Comida >= periodo.Entrada && periodo.Comida <= periodo.Salida)
                            {
                                tiempoLaboral += (salida - periodo.Comida.Value.AddMinutes(horario.DuracionComida).AddMinutes(horario.ToleranciaComida)).TotalMinutes;
                                tiempoLaboral += (periodo.Comida.Value - entrada).TotalMinutes;
                            }
                            else
                            {
                                tiempoLaboral += (salida - entrada).TotalMinutes;
                            }

                            periodo.TiempoLaboral = Convert.ToDecimal(tiempoLaboral);
                        }
                    }
                    periodo.Origen = origen;
                    // Update writes the period and returns it with the ID assigned by the stored
                    // procedure.
                    periodo = this.Update(periodo);
                }
                return periodo;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Unexpected errors are wrapped in a BusinessException, while BusinessExceptions
                // pass through the earlier catch.
                throw new BusinessException("Error al consultar el periodo de trabajo", ex);
            }
        }

        /// <summary>
        /// Returns the period stored for the employee on the date, or null when the function
        /// returns an ID of 0 or less. Only the date and employee are sent to the function; idTurno
        /// is not part of the lookup. Errors are rethrown without wrapping.
        /// </summary>
        public PeriodoTrabajoInfo GetPeriodoTrabajoEmpleado(DateTime fecha, int idEmpleado, int idTurno)
        {
            try
            {
                PeriodoTrabajoInfo periodo = null;

                FunctionSQL function = new FunctionSQL("RH", "fxPeriodosTrabajoEmpleado", this.Connection, this.Transaction);
                function.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
                function.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;

                // The scalar is cast directly to int, so the function must return an integer value
                // rather than database null.
                int id = (int)function.GetScalar();

                if (id > 0)
                {
                    periodo = this.GetDetail(id);
                }

                return periodo;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks the database whether the date is a working day. A missing idCalendario is sent as
        /// database null, and the time part of the date is dropped.
        /// </summary>
        public bool IsFechaHabil(DateTime fecha, int? idCalendario = null)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxFechaHabil", this.Connection, this.Transaction);
                if (idCalendario.HasValue)
                    function.Parameters.Add("@IdCalendario", DbType.Int32).Value = idCalendario.Value;
                else
                    function.Parameters.Add("@IdCalendario", DbType.Int32).Value = DBNull.Value;

                function.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
                return (bool)function.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar la fecha", ex);
            }
        }

        /// <summary>
        /// Returns the next working date for the turn from the given date, or null when the
        /// function returns null or database null.
        /// </summary>
        public DateTime? GetFechaHabilNextAccion(int idTurno, DateTime fecha)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxFechaHabilNextAccion", this.Connection, this.Transaction);
                function.Parameters.Add("@IdTurno", DbType.Int32).Value = idTurno;
                function.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;

                object result = function.GetScalar();

                DateTime? fechaNextAccion = null;

                if (result != null && result != DBNull.Value)
                {
                    fechaNextAccion = (DateTime)result;
                }

                return fechaNextAccion;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar la próxima fecha hábil", ex);
            }
        }

        /// <summary>
        /// Loads the employee's periods between the two dates, with the time parts dropped. It then
        /// attaches the cached turn and schedule to each row that has a positive identifier; rows
        /// with 0 keep Turno and Horario unset.
        /// </summary>
        public List<PeriodoTrabajoInfo> GetPeriodoTrabajo(int idEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                StoredProcedure procedure = new StoredProcedure("RH", "PeriodosTrabajoEmpleado", this.Connection, this.Transaction);
                procedure.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                procedure.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni.Date;
                procedure.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin.Date;

                var data = procedure.GetTable();

                var periodos = data.ToList<PeriodoTrabajoInfo>();

                periodos.ForEach((periodo) => {
                    if(periodo.IdTurno > 0)
                        periodo.Turno = new TurnoService(this.SessionID, this.Connection, this.Transaction).GetDetailFromCache(periodo.IdTurno);

                    if(periodo.IdHorario > 0)
                    {
                        HorarioService horarioService = new HorarioService(this.SessionID, this.Connection, this.Transaction);

                        periodo.Horario = horarioService.GetDetailFromCache(periodo.IdHorario);
                    }
                });

                return periodos;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el periodo de trabajo", ex);
            }
        }

        /// <summary>
        /// Applies a batch of edited periods in list order. "DELETED" rows are removed, "UNCHANGED"
        /// rows are skipped, and any other state regenerates the row through Generar with regenerar
        /// set to true. That archives and deletes the period stored for the same date and employee
        /// before rebuilding it from the row's turn and schedule. An exception stops the batch at
        /// the failing row.
        /// </summary>
        public void UpdatePeriodoTurnoHorario(List<PeriodoTrabajoInfo> periodos)
        {
            try
            {
                periodos.ForEach((periodo) =>
                {
                    if (periodo.State == "DELETED")
                    {
                        Delete(periodo.ID);
                    }
                    else if (periodo.State != "UNCHANGED")
                    {
                        Generar(periodo.Fecha, periodo.IdEmpleado, periodo.IdTurno, periodo.IdHorario, true, periodo.Manual, "PeriodoTrabajoMaintenance");
                    }
                });
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al acutalizar turno y/o horario del periodo de trabajo", ex);
            }
        }

        /// <summary>
        /// Returns the raw table of periods for a branch on a date. No transaction is passed, and
        /// the date is sent with its time part, unlike the other lookups, which use fecha.Date.
        /// </summary>
        public DataTable GetPeriodoTrabajoFecha(int idSucursal, DateTime fecha)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxPeriodosTrabajoFechaSEL", this.Connection);
                function.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                function.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                return function.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el periodo de trabajo", ex);
            }
        }

        /// <summary>
        /// Runs the history procedure for the period with the given ID and records origen alongside
        /// it. Generar calls this before deleting a period.
        /// </summary>
        public void GuardarHistorial(int id, string origen = "")
        {
            try
            {
                StoredProcedure function = new StoredProcedure("RH", "PeriodosTrabajoHistUPD", this.Connection, this.Transaction);
                function.Parameters.Add("@ID", DbType.Int32).Value = id;
                function.Parameters.Add("@Origen", DbType.String).Value = origen;                
                function.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el historial", ex);
            }
        }

        #region Constructors
        /// <summary>
        /// Connection and transaction are shared with every helper service created inside this
        /// class. The shorter constructors pass null for the parts they omit.
        /// </summary>
        public PeriodoTrabajoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction) { }

        public PeriodoTrabajoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public PeriodoTrabajoService(Guid sessionID) : this(sessionID, null, null) { }
        #endregion

        #region Methods
        /// <summary>
        /// Loads one period by ID through a function that also receives the current session user.
        /// No row raises a BusinessException, and more than one row makes Single throw. ID is set
        /// from the argument after mapping.
        /// </summary>
        public PeriodoTrabajoInfo GetDetail(int identity)
        {
            FunctionSQL function = new FunctionSQL("RH", "fxPeriodosTrabajoSEL", this.Connection, this.Transaction);
            function.Parameters.Add("@ID", DbType.Int32).Value = identity;
            function.Parameters.Add("@IdUsuario", DbType.Int32).Value = this.Session.User.Identity;
            DataTable data = function.GetTable();

            if (data.Rows.Count == 0)
                throw new BusinessException("No se encontró un perido de trabajo con el identificador " + identity);

            PeriodoTrabajoInfo info = data.ToList<PeriodoTrabajoInfo>().Single();
            info.ID = identity;
            return info;
        }

        public PeriodoTrabajoInfo Update(PeriodoTrabajoInfo periodo)
        {
            StoredProcedure procedure = new StoredProcedure("RH", "PeriodosTrabajoUPD", this.Connection, this.Transaction);
            procedure.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = periodo.ID;
            procedure.Parameters.Add("@Fecha", DbType.DateTime).Value = periodo.Fecha;
            procedure.Parameters.Add("@IdEmpleado", DbType.Int32).Value = periodo.IdEmpleado;

            procedure.Parameters.Add("@IdTurno", DbType.Int32).Value = periodo.IdTurno;
            procedure.Parameters.Add("@Ciclo", DbType.Int32).Value = periodo.Ciclo;
            procedure.Parameters.Add("@Dia", DbType.Int32).Value = periodo.Dia;
            procedure.Parameters.Add("@IdHorario", DbType.Int32).Value = periodo.IdHorario;

            if (periodo.Entrada.HasValue)
                procedure.Parameters.Add("@Entrada", DbType.DateTime).Value = periodo.Entrada;
            else
                procedure.Parameters.Add("@Entrada", DbType.DateTime).Value = DBNull.Value;

            if (periodo.MinEntrada.HasValue)
                procedure.Parameters.Add("@MinEntrada", DbType.Int32).Value = periodo.MinEntrada;
            else
                procedure.Parameters.Add("@MinEntrada", DbType.Int32).Value = DBNull.Value;

            if (periodo.MaxEntrada.HasValue)
                procedure.Parameters.Add("@MaxEntrada", DbType.Int32).Value = periodo.MaxEntrada;
            else
                procedure.Parameters.Add("@MaxEntrada", DbType.Int32).Value = DBNull.Value;

            if (periodo.Salida.HasValue)
                procedure.Parameters.Add("@Salida", DbType.DateTime).Value = periodo.Salida;
            else
                procedure.Parameters.Add("@Salida", DbType.DateTime).Value = DBNull.Value;

            if (periodo.MinSalida.HasValue)
                procedure.Parameters.Add("@MinSalida", DbType.Int32).Value = periodo.MinSalida;
            else
                procedure.Parameters.Add("@MinSalida", DbType.Int32).Value = DBNull.Value;

            if (periodo.MaxSalida.HasValue)
                procedure.Parameters.Add("@MaxSalida", DbType.Int32).Value = periodo.MaxSalida;
            else
                procedure.Parameters.Add("@MaxSalida", DbType.Int32).Value = DBNull.Value;

            if (periodo.Comida.HasValue)
                procedure.Parameters.Add("@Comida", DbType.DateTime).Value = periodo.Comida;
            else
                procedure.Parameters.Add("@Comida", DbType.DateTime).Value = DBNull.Value;

            if (periodo.TiempoComida.HasValue)
                procedure.Parameters.Add("@TiempoComida", DbType.Int32).Value = periodo.TiempoComida;
            else
                procedure.Parameters.Add("@TiempoComida", DbType.Int32).Value = DBNull.Value;

            if (periodo.MaxComida.HasValue)
                procedure.Parameters.Add("@MaxComida", DbType.Int32).Value = periodo.MaxComida;
            else
                procedure.Parameters.Add("@MaxComida", DbType.Int32).Value = DBNull.Value;

            if (periodo.Retardo.HasValue)
                procedure.Parameters.Add("@Retardo", DbType.Int32).Value = periodo.Retardo;
            else
                procedure.Parameters.Add("@Retardo", DbType.Int32).Value = DBNull.Value;

            if (periodo.Falta.HasValue)
                procedure.Parameters.Add("@Falta", DbType.Int32).Value = periodo.Falta;
            else
                procedure.Parameters.Add("@Falta", DbType.Int32).Value = DBNull.Value;

            // TiempoLaboral is sent as a decimal number of minutes, as computed by Generar.
            procedure.Parameters.Add("@TiempoLaboral", DbType.Decimal).Value = periodo.TiempoLaboral;
            procedure.Parameters.Add("@Manual", DbType.Boolean).Value = periodo.Manual;

            procedure.Parameters.Add("@TipoHorario", DbType.String).Value = periodo.TipoHorario;
            procedure.Parameters.Add("@TipoEvaluacion", DbType.String).Value = periodo.TipoEvaluacion;

            procedure.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;
            procedure.Parameters.Add("@PCUpdate", DbType.String).Value = this.Session.WorkStation;
            procedure.Parameters.Add("@Origen", DbType.String).Value = periodo.Origen;

            procedure.Execute();

            periodo.ID = (int)procedure.Parameters["@ID"].Value;

            return periodo;
        }

        /// <summary>
        /// Deletes the period with the given ID. No history is saved here, so callers that need an
        /// archive call GuardarHistorial first, as Generar does.
        /// </summary>
        public void Delete(int identity)
        {
            StoredProcedure procedure = new StoredProcedure("RH", "PeriodosTrabajoDEL", this.Connection, this.Transaction);
            procedure.Parameters.Add("@ID", DbType.Int32).Value = identity;
            procedure.Execute();
        }
        #endregion 
    }
}

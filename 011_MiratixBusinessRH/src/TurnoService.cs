/*
 * Loads, saves and expands turno records through RH-schema SQL functions and stored procedures,
 * using the Connection and Transaction given at construction. GetDetail fills a TurnoInfo from the
 * catalog row and then attaches its horario rows from GetHorarios. Update sends the turno fields
 * through SPUpdate, then upserts or deletes each horario by its tracked State, clears the cache
 * and reloads the horarios. GetCalendarioHorario turns a loaded turno into one CicloLaboralFecha
 * per date, combining its horarios, its cycle layout and the non-working dates from
 * GetFechaInHabil. Most query and horario methods wrap failures in a BusinessException with a
 * Spanish message. GetEmpleadosByTurno and TurnoEmpleadoUpdate let exceptions propagate unwrapped.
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
    public class TurnoService : CatalogService<TurnoInfo>
    {
        #region Public Methods

        public DataTable LoadList()
        {
            try
            {
                var fx = new FunctionSQL("RH", "fxTurnosCBO", Connection, Transaction);
                var dt = fx.GetTable();
                return dt;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de turnos.", ex);
            }
        }

        public void UpdateHorario(int idTurno, TurnoHorarioItem item)
        {
            try
            {
                var sp = new StoredProcedure("RH", "TurnosHorariosUPD", Connection, Transaction);

                // @ID is InputOutput: the item's current ID goes in, and whatever the procedure
                // leaves there is copied back into item.ID after Execute, so the caller's item
                // carries the ID the procedure returned.
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                sp.Parameters.Add("@IdTurno", DbType.Int32).Value = idTurno;
                sp.Parameters.Add("@Ciclo", DbType.Int32).Value = item.Ciclo;
                sp.Parameters.Add("@Dia", DbType.Int32).Value = item.Dia;
                sp.Parameters.Add("@IdHorario", DbType.Int32).Value = item.IdHorario;

                sp.Execute();

                item.ID = (int)sp.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el horario", ex);
            }
        }

        public void DeleteHorario(int idTurnoHorario)
        {
            try
            {
                var sp = new StoredProcedure("RH", "TurnosHorariosDEL", Connection, Transaction);

                sp.Parameters.Add("@ID", DbType.Int32).Value = idTurnoHorario;

                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el horario", ex);
            }
        }

        public List<TurnoHorarioItem> GetHorarios(int idTurno)
        {
            try
            {
                var fx = new FunctionSQL("RH", "fxTurnosHorariosByTurno", Connection, Transaction);

                fx.Parameters.Add("@IdTurno", DbType.Int32).Value = idTurno;

                var dt = fx.GetTable();

                // ToList maps each returned row onto a TurnoHorarioItem.
                var list = dt.ToList<TurnoHorarioItem>();

                list.ForEach(horario =>
                {
                    // Rows with IdHorario 0 or less keep Horario null. The others get their
                    // HorarioInfo from HorarioService's cache lookup, sharing this service's
                    // session, connection and transaction.
                    if (horario.IdHorario > 0)
                    {
                        HorarioService service = new HorarioService(SessionID, Connection, Transaction);
                        horario.Horario = service.GetDetailFromCache(horario.IdHorario);
                    }
                });

                return list;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los horarios", ex);
            }
        }

        public CalendarioLaboral GetCalendarioHorario(TurnoInfo turno, DateTime? fechaIni, DateTime? fechaFin, int? dias)
        {
            try
            {
                var ciclos = new List<CicloLaboralFecha>();

                // The type comes from turno.Tipo, but any dias value, even 0, forces a
                // Personalizado calendar.
                var tipo = this.GetTipo(turno);

                var calendario = new CalendarioLaboral(dias.HasValue ? TipoCalendario.Personalizado : tipo);

                // Defaults are loaded first so that a missing fechaIni or fechaFin can fall back
                // to them; the fallbacks read .Value, so LoadDefaultDate has to leave both dates
                // set.
                calendario.LoadDefaultDate();

                if (fechaIni.HasValue)
                    calendario.FechaInicio = fechaIni;
                else
                    fechaIni = calendario.FechaInicio.Value;

                if (fechaFin.HasValue)
                    calendario.FechaTermino = fechaFin;
                else
                    fechaFin = calendario.FechaTermino.Value;

                // Non-working dates are fetched once for the whole resolved range, before the
                // loop.
                calendario.DiasInhabil = this.GetFechaInHabil(turno.Identity, fechaIni.Value, fechaFin.Value);

                //Se agregan los ciclos y la cantidad de días
                if (dias.HasValue && dias.Value > 0)
                {
                    // A positive dias gives a single cycle, number 1, of that many days. With dias
                    // 0 or negative the calendar is still Personalizado, but the cycles come from
                    // the horarios below.
                    calendario.AddCicloDetail(1, dias.Value, 1);
                }
                else
                {
                    // Each cycle's length is the number of horario rows carrying that cycle
                    // number; e.g. rows for ciclo 1 days 1–7 and ciclo 2 days 1–7 give two cycles
                    // of 7 days each.
                    var cicloDetails = from h in turno.Horarios
                                       group h by h.Ciclo into g
                                       select new { Ciclo = g.Key, Dias = g.Count() };

                    foreach (var item in cicloDetails)
                    {
                        calendario.AddCicloDetail(item.Ciclo, item.Dias, item.Ciclo);
                    }
                }

                //Se recorren todas las fechas
                do
                {
                    // The loop is do/while, so the first date is processed even when fechaIni is
                    // already past fechaFin. GetCiclo picks the cycle the current date falls in.
                    var cicloLaboral = calendario.GetCiclo(fechaIni.Value);

                    // For Tipo "S" the horario day is DayOfWeek plus one, so Sunday is 1 and a
                    // Wednesday (DayOfWeek 3) looks for Dia 4. For any other Tipo it is the day of
                    // the month, e.g. the 15th looks for Dia 15.
                    var horarioDia = turno.Horarios.Where(h => h.Ciclo == cicloLaboral.NumCiclo && h.Dia == (turno.Tipo == "S" ? (int)fechaIni.Value.DayOfWeek + 1 : fechaIni.Value.Day)).FirstOrDefault();

                    var detail = new CicloLaboralFecha();

                    detail.Fecha = fechaIni.Value;
                    detail.NumCiclo = cicloLaboral.NumCiclo;
                    // Every date needs a horario row for its cycle and day: otherwise
                    // FirstOrDefault yields null, reading Dia throws, and the error comes back as
                    // a BusinessException.
                    detail.Dia = horarioDia.Dia;
                    detail.IdHorario = horarioDia.IdHorario;
                    // Matching uses exact DateTime equality, so a date carrying a time part never
                    // equals a midnight non-working date.
                    detail.Habil = !calendario.DiasInhabil.Exists(dia => dia == fechaIni);
                    detail.FechaIni = cicloLaboral.FechaInicio;
                    detail.FechaFin = cicloLaboral.FechaTermino;

                    calendario.Fechas.Add(detail);

                    fechaIni = fechaIni.Value.AddDays(1);
                }
                while (fechaIni <= fechaFin.Value);

                return calendario;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los horarios del turno", ex);
            }
        }

        public List<DateTime> GetFechaInHabil(int idTurno, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                var dates = new List<DateTime>();

                var fx = new FunctionSQL("RH", "fxFechasInhabil", Connection, Transaction);

                fx.Parameters.Add("@IdTurno", DbType.Int32).Value = idTurno;
                fx.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni;
                fx.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin;

                var dt = fx.GetTable();

                // Each row's Fecha column is cast straight to DateTime, so it has to hold a
                // non-null date.
                foreach (DataRow row in dt.Rows)
                {
                    dates.Add((DateTime)row["Fecha"]);
                }

                return dates;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar la fecha", ex);
            }
        }

        /// <summary>
        /// Tipo "S" maps to Semanal and "M" to Mensual; any other value, including null, gives
        /// Personalizado.
        /// </summary>
        public TipoCalendario GetTipo(TurnoInfo turno)
        {
            TipoCalendario tipo;

            if (turno.Tipo == "S")
                tipo = TipoCalendario.Semanal;
            else if (turno.Tipo == "M")
                tipo = TipoCalendario.Mensual;
            else
                tipo = TipoCalendario.Personalizado;

            return tipo;
        }

        public DataTable GetEmpleadosByTurno(int idTurno, int idSucursal)
        {
            // Unlike the other queries, this one passes no transaction and does not wrap
            // exceptions.
            var fx = new FunctionSQL("RH", "fxEmpleadosByTurno", Connection);
            fx.Parameters.Add("@IdTurno", DbType.Int32).Value = idTurno;
            fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
            return fx.GetTable();
        }

        /// <summary>
        /// The facade calls this both to assign a turno and, with idTurno 0, to remove it.
        /// </summary>
        public void TurnoEmpleadoUpdate(int idEmpleado, int idTurno)
        {
            StoredProcedure sp = new StoredProcedure("RH", "TurnoEmpleadoUPD", Connection, Transaction);
            sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
            sp.Parameters.Add("@IdTurno", DbType.Int32).Value = idTurno;
            sp.Execute();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Chains to an empty session with no connection or transaction; the facade uses it for its
        /// base service.
        /// </summary>
        internal TurnoService() : this(Guid.Empty) { }

        public TurnoService(Guid sessionID) : this(sessionID, null, null) { }

        public TurnoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        /// <summary>
        /// Schema "RH" and table "Turnos" go to the catalog base, and the connection and
        /// transaction are stored as given, null included.
        /// </summary>
        public TurnoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("RH", "Turnos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        #endregion

        #region Overridable Methods

        public override void GetDetail(int idTurno, TurnoInfo turno, bool checkStatus)
        {
            // The base call has to run first because the fields below are read from ItemInfo. Each
            // cast is direct, so a NULL in any of these columns throws.
            base.GetDetail(idTurno, turno, checkStatus);
            turno.Nombre = ItemInfo["Nombre"].ToString();
            turno.Tipo = ItemInfo["Tipo"].ToString();
            turno.TipoPeriodo = ItemInfo["TipoPeriodo"].ToString();
            turno.Ciclo = (int)ItemInfo["Ciclo"];
            turno.Retardos = (int)ItemInfo["Retardos"];
            turno.PeriodoDias = (int)ItemInfo["PeriodoDias"];
            turno.Accion = ItemInfo["Accion"].ToString();
            turno.DiasAccion = (int)ItemInfo["DiasAccion"];
            turno.Nocturno = (bool)ItemInfo["Nocturno"];
            turno.IdJornada = (int)ItemInfo["IdJornada"];
            turno.Dom = (bool)ItemInfo["Dom"];
            turno.Lun = (bool)ItemInfo["Lun"];
            turno.Mar = (bool)ItemInfo["Mar"];
            turno.Mie = (bool)ItemInfo["Mie"];
            turno.Jue = (bool)ItemInfo["Jue"];
            turno.Vie = (bool)ItemInfo["Vie"];
            turno.Sab = (bool)ItemInfo["Sab"];
            turno.Horarios = this.GetHorarios(turno.Identity);
        }

        public override TurnoInfo Update(TurnoInfo turno)
        {
            // The turno-specific parameters are added to SPUpdate before base.Update runs.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = turno.Nombre;
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = turno.Tipo;
            SPUpdate.Parameters.Add("@TipoPeriodo", DbType.String).Value = turno.TipoPeriodo;
            SPUpdate.Parameters.Add("@Ciclo", DbType.Int32).Value = turno.Ciclo;
            SPUpdate.Parameters.Add("@Retardos", DbType.Int32).Value = turno.Retardos;
            SPUpdate.Parameters.Add("@PeriodoDias", DbType.Int32).Value = turno.PeriodoDias;
            SPUpdate.Parameters.Add("@Accion", DbType.String).Value = turno.Accion;
            SPUpdate.Parameters.Add("@DiasAccion", DbType.Int32).Value = turno.DiasAccion;
            SPUpdate.Parameters.Add("@Nocturno", DbType.Boolean).Value = turno.Nocturno;
            SPUpdate.Parameters.Add("@IdJornada", DbType.Int32).Value = turno.IdJornada;
            SPUpdate.Parameters.Add("@IdCuenta", DbType.String).Value = turno.IdCuenta;
            SPUpdate.Parameters.Add("@Dom", DbType.Boolean).Value = turno.Dom;
            SPUpdate.Parameters.Add("@Lun", DbType.Boolean).Value = turno.Lun;
            SPUpdate.Parameters.Add("@Mar", DbType.Boolean).Value = turno.Mar;
            SPUpdate.Parameters.Add("@Mie", DbType.Boolean).Value = turno.Mie;
            SPUpdate.Parameters.Add("@Jue", DbType.Boolean).Value = turno.Jue;
            SPUpdate.Parameters.Add("@Vie", DbType.Boolean).Value = turno.Vie;
            SPUpdate.Parameters.Add("@Sab", DbType.Boolean).Value = turno.Sab;

            var info = base.Update(turno);

            // Horarios are saved after the turno so they can use info.Identity from base.Update.
            // ADDED and MODIFIED items are upserted. DELETED items are removed only when their ID
            // is above 0, so an item added and deleted before saving is skipped. Any other State
            // is left alone.
            turno.Horarios.ForEach(horario =>
            {
                if (horario.State == "ADDED" || horario.State == "MODIFIED")
                {
                    UpdateHorario(info.Identity, horario);
                }
                else if (horario.State == "DELETED" && horario.ID > 0)
                {
                    DeleteHorario(horario.ID);
                }
            });

            // The cache is cleared and the horarios reloaded so the returned info holds their IDs
            // and HorarioInfo as stored now.
            ClearCache(info.Identity);

            info.Horarios = GetHorarios(info.Identity);

            return info;
        }

        public override TurnoInfo Create()
        {
            return new TurnoInfo();
        }

        #endregion
    }
}

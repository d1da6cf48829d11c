/*
 * Builds and stores one employee's daily attendance record from raw clock punches and a work
 * period's schedule. Generar looks up any existing record for the day through GetChecadaEmpleado
 * and GetDetail. When asked to regenerate, it deletes that record first. It then fetches punches
 * through ChecadorService, assigns them to entry, lunch start, lunch end and exit with
 * GetFechaSlot and GetTranaccionByHora, computes worked minutes and saves through Update. Every
 * query and procedure runs on the Connection and Transaction the service was constructed with, so
 * the delete and the re-insert share that transaction.
 */
using System;
using Miratix.Kernel;
using System.Data;
using System.Data.SqlClient;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System.Collections.Generic;
using Miratix.Business.RH;
using System.Linq;

namespace Miratix.Business.RH
{
    public class ChecadaService : Miratix.Kernel.Service
    {
        /// <summary>
        /// Returns the stored record as it is unless regenerar is true or none exists. Only a
        /// freshly built record is evaluated and written.
        /// </summary>
        public ChecadaInfo Generar(DateTime fecha, Int32 idEmpleado, PeriodoTrabajoInfo periodo, Boolean regenerar = false)
        {
            try
            {
                ChecadaInfo info = GetChecadaEmpleado(fecha, idEmpleado);

                // With regenerar, the old row is removed and info is cleared, so the block below
                // rebuilds it. The rebuilt row gets a new ID from Update.
                if (info != null & regenerar)
                {
                    Delete(info.ID);
                    info = null;
                }

                if (info == null)
                {
                    info = info ?? new ChecadaInfo();
                    info.IdPeriodoTrabajo = periodo.ID;
                    info.Fecha = fecha.Date;
                    info.IdEmpleado = idEmpleado;

                    ChecadorService checadorSvc = new ChecadorService(SessionID, Connection, Transaction);

                    // Each slot is matched on fecha moved by its scheduled day offset from the
                    // entry, so a shift crossing midnight reads exit punches from the next day; a
                    // missing time falls back to fecha.
                    DateTime fechaIni = fecha.Date;
                    // Lunch and exit searches use their own day offsets, while entry always uses
                    // fecha's date.
                    DateTime fechaMidle = GetFechaSlot(fecha, periodo.Entrada, periodo.Comida);
                    DateTime fechaFin = GetFechaSlot(fecha, periodo.Entrada, periodo.Salida);

                    // One fetch feeds every slot search below, so a punch outside this range can't
                    // be matched to any slot.
                    List<TransaccionItem> list = checadorSvc.GetTransaccionesEmpleado(fechaIni, fechaFin, idEmpleado, null);
                    TransaccionItem itemIni = null, itemInitMidle = null, itemEndMidle = null, itemEnd = null;

                    // For schedule type "L" or when exit isn't evaluated, entry is simply the
                    // earliest punch, with no time window.
                    if (periodo.TipoHorario == "L" ||
                        periodo.TipoEvaluacion == "NO_EVALUAR_SALIDA")
                    {
                        itemIni = list.OrderBy(t => t.Fecha).FirstOrDefault();
                    }
                    else
                    {
                        itemIni = GetTranaccionByHora(list, fechaIni, periodo.Entrada, periodo.MinEntrada, periodo.MaxEntrada);
                    }
                    info.Entrada = itemIni?.Fecha;
                    info.IdChecadorEntrada = itemIni?.IdChecador ?? 0;

                    // Lunch start is searched from Comida forward up to TiempoComida - 1 minutes,
                    // with nothing before it. For example, Comida 14:00 and TiempoComida 60 give a
                    // window of 14:00 to 14:59. A null TiempoComida makes the bound null, which
                    // counts as 0.
                    itemInitMidle = GetTranaccionByHora(list, fechaMidle, periodo.Comida, new Int32?(0), periodo.TiempoComida - 1);
                    info.ComidaInicio = itemInitMidle?.Fecha;
                    info.IdChecadorInicioComida = itemInitMidle?.IdChecador ?? 0;

                    // Lunch end is only looked for once a lunch start was found. That also
                    // guarantees periodo.Comida is non-null here, because GetTranaccionByHora
                    // returns null for a null hora.
                    if (itemInitMidle != null)
                    {
                        Int32 comida = periodo.TiempoComida.Value;
                        comida = comida > 1 ? comida - 1 : comida;
                        // The target is Comida + TiempoComida, searched TiempoComida - 1 minutes
                        // back and MaxComida minutes forward. For example, 14:00, 60 and 15 give a
                        // target of 15:00 and a window of 14:01 to 15:15.
                        itemEndMidle = GetTranaccionByHora(list, fechaMidle, periodo.Comida.Value.AddMinutes(periodo.TiempoComida.Value), comida, periodo.MaxComida);
                        info.ComidaFin = itemEndMidle?.Fecha;
                        info.IdChecadorFinComida = itemEndMidle?.IdChecador ?? 0;
                    }

                    // A zero MaxSalida is widened to reach 23:59 of Salida's stored date; Salida
                    // 18:00 gives 359. This writes into the caller's periodo, so later calls with
                    // the same object keep the value. A null MaxSalida is not widened.
                    if (periodo.MaxSalida == 0 && periodo.Salida.HasValue)
                    {
                        periodo.MaxSalida = Convert.ToInt32((periodo.Salida.Value.Date.AddDays(1).AddMinutes(-1) - periodo.Salida.Value).TotalMinutes);
                    }

                    // In these modes exit is the latest punch of the day. With a single punch,
                    // entry and exit can be the same punch.
                    if (periodo.TipoHorario == "L" ||
                        periodo.TipoEvaluacion == "EVALUAR_CON_ENTRADA" ||
                        periodo.TipoEvaluacion == "NO_EVALUAR_SALIDA")
                    {
                        itemEnd = list.OrderByDescending(t => t.Fecha).FirstOrDefault();
                    }
                    else
                    {
                        itemEnd = GetTranaccionByHora(list, fechaFin, periodo.Salida, periodo.MinSalida, periodo.MaxSalida);
                    }
                    info.Salida = itemEnd?.Fecha;
                    info.IdChecadorSalida = itemEnd?.IdChecador ?? 0;

                    // When exit isn't evaluated, any entry earns the scheduled TiempoLaboral.
                    // Convert.ToInt32 rounds the decimal to the nearest whole number, and a tie
                    // goes to the even number.
                    if (info.Entrada != null && periodo.TipoEvaluacion == "NO_EVALUAR_SALIDA")
                    {
                        info.TiempoLaborado = Convert.ToInt32(periodo.TiempoLaboral);
                    }
                    else
                    {
                        // Without both entry and exit, TiempoLaborado keeps the value the new
                        // ChecadaInfo was created with.
                        if (info.Entrada != null && info.Salida != null)
                        {
                            // Lunch is excluded only when both lunch punches exist. For example,
                            // entry 08:00, lunch 14:00 to 15:00 and exit 18:00 give 360 + 180 =
                            // 540 minutes. Without lunch punches the span is 600.
                            if (periodo.TiempoComida > 0 && info.ComidaInicio != null && info.ComidaFin != null)
                            {
                                info.TiempoLaborado = 0;
                                info.TiempoLaborado += Convert.ToInt32((info.ComidaInicio.Value - info.Entrada.Value).TotalMinutes);
                                info.TiempoLaborado += Convert.ToInt32((info.Salida.Value - info.ComidaFin.Value).TotalMinutes);
                            }
                            else
                            {
                                info.TiempoLaborado = Convert.ToInt32((info.Salida.Value - info.Entrada.Value).TotalMinutes);
                            }
                        }
                    }

                    // Update returns the record with the ID produced by the stored procedure.
                    info = Update(info);
                }

                return info;
            }
            catch (Exception ex)
            {
                // Any failure, including from the lookup, delete or save, is wrapped in one
                // BusinessException that keeps the original as inner exception.
                throw new BusinessException("Error al evaluar las checadas", ex);
            }
        }

        /// <summary>
        /// The offset is the whole-day difference between the stored dates of the two schedule
        /// values, not their times. Values sharing a stored date give offset 0.
        /// </summary>
        private static DateTime GetFechaSlot(DateTime fecha, DateTime? entrada, DateTime? hora)
        {
            if (entrada == null || hora == null) return fecha.Date;
            return fecha.Date.AddDays((hora.Value.Date - entrada.Value.Date).Days);
        }

        /// <summary>
        /// Picks the punch closest to hora within a window around it, or null when hora is null or
        /// nothing falls inside.
        /// </summary>
        public TransaccionItem GetTranaccionByHora(List<TransaccionItem> transacciones, DateTime fecha, DateTime? hora, Int32? minValue, Int32? maxValue)
        {
            if (hora != null)
            {
                hora = DateTimeHelper.GetDateTime(fecha, hora.Value);

                // The window starts minValue minutes before and ends maxValue minutes after hora
                // on fecha; null bounds count as 0. For example, if hora resolves to 08:00,
                // minValue 10 and maxValue 30 give 07:50 to 08:30.
                DateTime minHora = DateTimeHelper.GetDateTime(fecha, hora.Value).AddMinutes((minValue ?? 0) * (-1));
                DateTime maxHora = DateTimeHelper.GetDateTime(fecha, hora.Value).AddMinutes(maxValue ?? 0);

                IEnumerable<TransaccionItem> items = transacciones.Where(t => DateTimeHelper.GetDateTime(t.Fecha, t.Fecha) >= minHora &&
                DateTimeHelper.GetDateTime(t.Fecha, t.Fecha) <= maxHora);

                if (items.Count() > 0)
                {
                    // itemMayor is the earliest punch at or after hora, and itemMenor is the
                    // latest at or before it. A punch exactly at hora is both.
                    TransaccionItem itemMayor = items.Where(t => t.Fecha >= hora).OrderBy(t => t.Fecha).FirstOrDefault();
                    TransaccionItem itemMenor = items.Where(t => t.Fecha <= hora).OrderByDescending(t => t.Fecha).FirstOrDefault();

                    if (itemMayor != null && itemMenor != null)
                    {
                        // On equal distance the later punch wins, because only a strictly larger
                        // gap selects itemMenor. For example, with hora 08:00 and punches 07:55
                        // and 08:04, the gaps are 4 and 5 minutes, so 08:04 is chosen.
                        if (Math.Abs((itemMayor.Fecha - hora.Value).TotalMinutes) >
                            Math.Abs((itemMenor.Fecha - hora.Value).TotalMinutes))
                        {
                            return itemMenor;
                        }

                        return itemMayor;
                    }
                    else if (itemMayor != null)
                    {
                        return itemMayor;
                    }
                    else
                    {
                        return itemMenor;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the record's ID with fxChecadasEmpleado for the date part of fecha. A result of 0
        /// or less means no record exists, and null is returned.
        /// </summary>
        public ChecadaInfo GetChecadaEmpleado(DateTime fecha, Int32 idEmpleado)
        {
            try
            {
                ChecadaInfo result = null;
                FunctionSQL fx = new FunctionSQL("RH", "fxChecadasEmpleado", Connection, Transaction);
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
                fx.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                Int32 id = (Int32)fx.GetScalar();

                if (id > 0)
                {
                    result = GetDetail(id);
                }
                return result;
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
        /// The connection and transaction given here are reused by every FunctionSQL,
        /// StoredProcedure and nested ChecadorService this class creates.
        /// </summary>
        public ChecadaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction) { }
        public ChecadaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }
        public ChecadaService(Guid sessionID) : this(sessionID, null, null) { }

        /// <summary>
        /// Reads one record through fxChecadasSEL with the session user's identity. No rows raises
        /// BusinessException. More than one row makes Single throw. ID is taken from the argument
        /// rather than the row.
        /// </summary>
        public ChecadaInfo GetDetail(Int32 identity)
        {
            FunctionSQL fx = new FunctionSQL("RH", "fxChecadasSEL", Connection, Transaction);
            fx.Parameters.Add("@ID", DbType.Int32).Value = identity;
            fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            DataTable table = fx.GetTable();

            if (table.Rows.Count == 0)
                throw new BusinessException($"No se encontró las checadas con el identificador{identity}");

            ChecadaInfo item = DataTableUtils.ToList<ChecadaInfo>(table).Single();
            item.ID = identity;
            return item;
        }
        public ChecadaInfo Update(ChecadaInfo info)
        {
            StoredProcedure sp = new StoredProcedure("RH", "ChecadasUPD", Connection, Transaction);

            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = info.ID;
            sp.Parameters.Add("@Fecha", DbType.DateTime).Value = info.Fecha;
            sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = info.IdEmpleado;
            sp.Parameters.Add("@IdPeriodoTrabajo", DbType.Int32).Value = info.IdPeriodoTrabajo;

            if (info.Entrada.HasValue) sp.Parameters.Add("@Entrada", DbType.DateTime).Value = info.Entrada;
            else sp.Parameters.Add("@Entrada", DbType.DateTime).Value = DBNull.Value;

            if (info.Salida.HasValue) sp.Parameters.Add("@Salida", DbType.DateTime).Value = info.Salida;
            else sp.Parameters.Add("@Salida", DbType.DateTime).Value = DBNull.Value;

            if (info.ComidaInicio.HasValue) sp.Parameters.Add("@ComidaInicio", DbType.DateTime).Value = info.ComidaInicio;
            else sp.Parameters.Add("@ComidaInicio", DbType.DateTime).Value = DBNull.Value;

            if (info.ComidaFin.HasValue) sp.Parameters.Add("@ComidaFin", DbType.DateTime).Value = info.ComidaFin;
            else sp.Parameters.Add("@ComidaFin", DbType.DateTime).Value = DBNull.Value;

            sp.Parameters.Add("@TiempoLaborado", DbType.Int32).Value = info.TiempoLaborado;
            sp.Parameters.Add("@IdChecadorEntrada", DbType.Int32).Value = info.IdChecadorEntrada;
            sp.Parameters.Add("@IdChecadorSalida", DbType.Int32).Value = info.IdChecadorSalida;
            sp.Parameters.Add("@IdChecadorInicioComida", DbType.Int32).Value = info.IdChecadorInicioComida;
            sp.Parameters.Add("@IdChecadorFinComida", DbType.Int32).Value = info.IdChecadorFinComida;            
            sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
            sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;     
            sp.Execute();

            info.ID = (Int32)sp.Parameters["@ID"].Value;
            return info;
        }
        /// <summary>
        /// Removes the record through ChecadasDEL inside the service's transaction, if one was
        /// given.
        /// </summary>
        public void Delete(Int32 identity)
        {
            StoredProcedure sp = new StoredProcedure("RH", "ChecadasDEL", Connection, Transaction);
            sp.Parameters.Add("@ID", DbType.Int32).Value = identity;
            sp.Execute();
        }
    }
}

/*
 * Loads the active schedules for the session's user and branch and decides whether each should
 * fire at a given moment. LoadSchedules reads the list from fxSchedulesLST and keeps only active
 * rows. For each one it loads the full detail and attaches the last recorded review.
 * ReviewSchedule then requires several checks to pass: the start date, the frequency walk, the
 * date range, either an exact time or an interval slot, and a day-of-month or weekday rule. The
 * frequency and interval walks both start from LastReview when one exists, so reviews saved
 * through UpdateReview change later results. GetDetail and Update map the catalog columns to and
 * from ScheduleInfo.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using System.Globalization;

namespace Miratix.Kernel.Queue
{
    public class ScheduleService : CatalogService<ScheduleInfo> 
    {
        #region Operations
        public List<ScheduleInfo> LoadSchedules()
        {
            try
            {
                List<ScheduleInfo> schedulesT = new List<ScheduleInfo>();
                FunctionSQL SQL = new FunctionSQL("dbo", "fxSchedulesLST", Connection, Transaction);
                // The list depends on the session's user and branch, so two sessions can see
                // different schedules.
                SQL.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                SQL.Parameters.Add("@IdSucursal", DbType.Int32).Value = Session.User.IdBranch;
                DataTable tSchedule = SQL.GetTable();
                foreach (DataRow row in tSchedule.Rows)
                {
                    int ID = (int)row["ID"];
                    bool status = (bool)row["Activo"];
                    // Rows whose Activo column is false are skipped, so the returned list holds
                    // active schedules only.
                    if (status)
                    {
                        // A fresh service on the same connection and transaction loads each
                        // detail, and this instance stays free for the review lookup below.
                        ScheduleService schedule = new ScheduleService(SessionID, Connection, Transaction);
                        ScheduleInfo detail = schedule.GetDetailFromCache(ID);
                        // LastReview is null for a schedule never reviewed; the frequency and
                        // interval walks then start from FechaIni and HoraIni instead.
                        detail.LastReview = GetLasReview(ID);
                        schedulesT.Add(detail);
                    }
                }
                return schedulesT;
            }
            catch (BusinessException ex)
            {
                // A BusinessException passes through unchanged; any other error is wrapped with a
                // generic message below.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el listado de schedules", ex);
            }
        }

        public bool ReviewSchedule(DateTimeOffset fecha, ScheduleInfo info)
        {
            // FechaIni is a DateTime that is converted with the local offset before being compared
            // as an instant, so a schedule that starts after fecha never fires.
            if ((DateTimeOffset)info.FechaIni <= fecha)
            {
                if (ReviewFrequencyInterval(fecha, info) && 
                    ReviewBetweenDate(fecha, info))
                {
                    // With EvaluarHoraEjecucion set, only the HoraEjecucion minute passes;
                    // otherwise the HoraIni to HoraFin interval slots decide.
                    if (info.EvaluarHoraEjecucion && !ReviewSpecificTime(fecha, info))
                        return false; 

                    if (!info.EvaluarHoraEjecucion && !ReviewExecutionInterval(fecha, info))
                        return false;

                    // A Frecuencia other than M, S or D falls out of the switch and reaches the
                    // final false, provided the frequency walk above did not already throw on it.
                    switch (info.Frecuencia)
                    {
                        case "M": return ReviewMonth(fecha, info);
                        case "S": return ReviewDayOfWeek(fecha, info);
                        case "D": return true;
                    }
                }
            }
            return false;
        }

        private bool ReviewDayOfWeek(DateTimeOffset fecha, ScheduleInfo info) 
        {
            // Used for weekly schedules: fecha's weekday selects the matching flag, so a Tuesday
            // fecha returns Martes.
            switch (fecha.DayOfWeek)
            {
                case DayOfWeek.Monday: return info.Lunes;
                case DayOfWeek.Tuesday: return info.Martes;
                case DayOfWeek.Wednesday: return info.Miercoles;
                case DayOfWeek.Thursday: return info.Jueves;
                case DayOfWeek.Friday: return info.Viernes;
                case DayOfWeek.Saturday: return info.Sabado;
                case DayOfWeek.Sunday: return info.Domingo;
                default: return false;
            }
        }

        private bool ReviewMonth(DateTimeOffset fecha, ScheduleInfo info)
        {
            // PrimerDiaMes wins over UltimoDiaMes, which wins over DiaMes. For example, with
            // UltimoDiaMes set, 29 Feb 2024 matches because DaysInMonth(2024, 2) is 29. A DiaMes
            // of 31 never matches in a 30-day month.
            if (info.PrimerDiaMes)
                return fecha.Day == 1;

            if (info.UltimoDiaMes)
                return fecha.Day == DateTime.DaysInMonth(fecha.Year, fecha.Month);

            return fecha.Day == info.DiaMes;
        }

        private bool ReviewSpecificTime(DateTimeOffset fecha, ScheduleInfo info)
        {
            // Only hour and minute are compared, each read in its own offset, so any fecha from
            // 08:30:00 to 08:30:59 passes for a HoraEjecucion of 08:30.
            return fecha.Hour == info.HoraEjecucion.Hour &&
                fecha.Minute == info.HoraEjecucion.Minute;
        }

        private bool ReviewBetweenDate(DateTimeOffset fecha, ScheduleInfo info)
        {
            // Only the dates are compared, and FechaFin is ignored unless EvaluarFechaFinal is
            // true.
            return fecha.Date >= info.FechaIni.Date && 
                (info.EvaluarFechaFinal == false || fecha.Date <= info.FechaFin.Date);
        }

        private bool ReviewBetweenTime(DateTimeOffset fecha, ScheduleInfo info) 
        {
            // Builds the HoraIni and HoraFin minutes on fecha's calendar day with the local
            // offset. It returns true when fecha lies between them, both ends included.
            DateTimeOffset start = new DateTimeOffset(
                new DateTime(
                    fecha.Year,
                    fecha.Month,
                    fecha.Day,
                    info.HoraIni.Hour,
                    info.HoraIni.Minute,
                    0
                )
            );
            DateTimeOffset end = new DateTimeOffset(
                new DateTime(
                    fecha.Year,
                    fecha.Month,
                    fecha.Day,
                    info.HoraFin.Hour,
                    info.HoraFin.Minute,
                    0
                )
            );

            return fecha >= start && fecha <= end;
        }

        /// <summary>
        /// Steps from a starting minute in IntervaloEjecucion-minute slots and returns true when a
        /// slot's hour and minute equal fecha's. For example, with HoraIni 08:00, an interval of 15
        /// and no review, fecha 08:45 matches on the fourth slot. Fecha 08:50 fails when the next
        /// slot, 09:00, passes it.
        /// </summary>
        private bool ReviewExecutionInterval(DateTimeOffset fecha, ScheduleInfo info)
        {
            DateTimeOffset startDate = new DateTimeOffset(
                    new DateTime(
                        fecha.Year,
                        fecha.Month,
                        fecha.Day,
                        info.HoraIni.Hour,
                        info.HoraIni.Minute,
                        0
                    )
                );
            DateTimeOffset endDate = new DateTimeOffset(
                new DateTime(
                    fecha.Year,
                    fecha.Month,
                    fecha.Day,
                    info.HoraFin.Hour,
                    info.HoraFin.Minute,
                    0
                )
            );

            DateTimeOffset evalDate;
            // A review within IntervaloEjecucion minutes of fecha, in either direction, restarts
            // the slots from that review. For example, with a review at 08:40 and an interval of
            // 15, fecha 08:55 matches but 08:50 does not.
            if (info.LastReview != null && 
                Math.Abs((info.LastReview.Hora - fecha).TotalMinutes) <= info.IntervaloEjecucion)
            {
                evalDate = new DateTimeOffset(
                    new DateTime(
                        info.LastReview.Hora.Year,
                        info.LastReview.Hora.Month,
                        info.LastReview.Hora.Day,
                        info.LastReview.Hora.Hour,
                        info.LastReview.Hora.Minute,
                        0
                    )
                );
            }
            else
            {
                evalDate = startDate;
            }
            
            do
            {
                if (evalDate.Hour == fecha.Hour && evalDate.Minute == fecha.Minute)
                {
                    return true;
                }
                else if (info.IntervaloEjecucion == 0) 
                {
                    return false;
                }
                else
                {
                    DateTimeOffset localDate = evalDate.AddMinutes(info.IntervaloEjecucion);
                    evalDate = localDate;
                    // The walk stops as soon as a slot passes fecha, or after a slot passes
                    // HoraFin on fecha's day through the loop condition.
                    if (localDate > fecha) 
                    {
                        return false;
                    }
                }
            } while (evalDate <= endDate);

            return false;

        }

        /// <summary>
        /// Walks forward from the last review date, or from FechaIni, in steps of
        /// IntervaloFrecuencia days, or through each day of every IntervaloFrecuencia-th week or
        /// month, until a step reaches fecha's date. Example: FechaIni 1 March with weekly
        /// interval 2 matches 1 to 7 March and 15 to 21 March.
        /// </summary>
        private bool ReviewFrequencyInterval(DateTimeOffset fecha, ScheduleInfo info)
        {
            DateTimeOffset startDate = new DateTimeOffset( 
                    new DateTime(
                        info.FechaIni.Year,
                        info.FechaIni.Month,
                        info.FechaIni.Day
                    )
                );
            // A recorded review restarts the walk from its date, so if the last review fell on
            // fecha's day the check passes at once.
            DateTimeOffset evalDate = info?.LastReview?.Hora.Date.Date ?? startDate;
            do
            {
                if (evalDate.Year == fecha.Year &&
                    evalDate.Month == fecha.Month &&
                    evalDate.Day == fecha.Day)
                {
                    return true; // Se cumple el intervalo en la fecha exacta
                }
                else if (info.IntervaloFrecuencia == 0)
                {
                    return false;
                }
                else
                {
                    DateTimeOffset localDate = AddFrequencyInterval(evalDate, info);
                    evalDate = localDate;
                    if (localDate > fecha)
                    {
                        return false; // El intervalo no se cumple en la fecha específica
                    }
                }
            } while (true);
        }

        /// <summary>
        /// Advances one step according to Frecuencia ("D", "S", "M"). Any other code throws,
        /// which aborts the whole review.
        /// </summary>
        private DateTimeOffset AddFrequencyInterval(DateTimeOffset fecha, ScheduleInfo info) 
        {
            switch (info.Frecuencia)
            {
                case "D": 
                    return fecha.AddDays(info.IntervaloFrecuencia);
                case "S": 
                    GregorianCalendar calendar = new GregorianCalendar();
                    DateTimeOffset nextDay = fecha.AddDays(1);
                    // While the day count from FechaIni is not a multiple of 7, the walk stays
                    // inside the current week block. With IntervaloFrecuencia 1, AddWeeks adds 0
                    // weeks, so every day matches.
                    if ((nextDay.Date - info.FechaIni.Date).Days % 7 != 0)
                        return nextDay;
                    return new DateTimeOffset(calendar.AddWeeks(nextDay.DateTime, info.IntervaloFrecuencia - 1));
                 case "M": 
                    // Walks the days of an active month; from the first day of the following
                    // month it jumps to the first day of the next active month.
                    DateTimeOffset nextDate = fecha.AddDays(1);
                    if (nextDate.Month == fecha.Month)
                        return nextDate;
                    // Starting from FechaIni 15 Jan with interval 3, the walk covers 15 to 31 Jan,
                    // then jumps from 1 Feb to 1 Apr. With interval 1, every day matches.
                    return nextDate.AddMonths(info.IntervaloFrecuencia - 1);
                default: 
                    throw new BusinessException("Parametro no definido correctamente");
            }
        }
        #endregion

        #region Reviews
        /// <summary>
        /// Returns a ScheduleHistory with only IdSchedule and Hora filled from the function's first
        /// row, or null when the function returns no rows.
        /// </summary>
        public ScheduleHistory GetLasReview(int idSchedule)
        {
            try
            {
                FunctionSQL SQL = new FunctionSQL("dbo", "fxSchedulesReviewsLast", Connection, Transaction);
                SQL.Parameters.Add("@IdSchedule", DbType.Int32).Value = idSchedule;
                DataTable tReviews = SQL.GetTable();
                if (tReviews.Rows.Count > 0)
                {
                    ScheduleHistory now = new ScheduleHistory();
                    now.IdSchedule = (int)tReviews.Rows[0]["IdSchedule"];
                    now.Hora = (DateTimeOffset)tReviews.Rows[0]["Hora"];
                    return now;
                }
                return null;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException($"Error al consultar la información del schedule {idSchedule}", ex);
            }
        }

        /// <summary>
        /// Convenience overload that wraps the id and time in a ScheduleHistory and saves it
        /// through the method below.
        /// </summary>
        public ScheduleHistory UpdateReview(int idSchedule, DateTimeOffset hora)
        {
            ScheduleHistory review = new ScheduleHistory();
            review.IdSchedule = idSchedule;
            review.Hora = hora;
            return UpdateReview(review);
        }

        /// <summary>
        /// Inserts through SchedulesReviewsINS and copies the output id into IdScheduleReview. The
        /// saved Hora is what the next LoadSchedules attaches as LastReview, if
        /// fxSchedulesReviewsLast returns this row.
        /// </summary>
        public ScheduleHistory UpdateReview(ScheduleHistory review)
        {
            try
            {
                StoredProcedure SP = new StoredProcedure("dbo", "SchedulesReviewsINS", Connection, Transaction);
                SP.Parameters.Add("@IdScheduleReview", DbType.Int32, ParameterDirection.Output);
                SP.Parameters.Add("@IdSchedule", DbType.Int32).Value = review.IdSchedule;
                // @Fecha receives the date part of Hora with the time at midnight, while @Hora
                // keeps the full value with its offset.
                SP.Parameters.Add("@Fecha", DbType.DateTime).Value = review.Hora.Date.Date;
                SP.Parameters.Add("@Hora", DbType.DateTimeOffset).Value = review.Hora;
                SP.Execute();
                review.IdScheduleReview = (int)SP.Parameters["@IdScheduleReview"].Value;
                return review;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el registro de revisión", ex);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The base is bound to the dbo.Schedules catalog. The shorter constructors chain here with
        /// a null transaction, then a null connection, and finally Guid.Empty.
        /// </summary>
        public ScheduleService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("dbo", "Schedules", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public ScheduleService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }
        public ScheduleService(Guid sessionID)
            : this(sessionID, null)
        {
        }
        internal ScheduleService()
            : this(Guid.Empty)
        {
        }
        #endregion

        #region Parameters
        /// <summary>
        /// The base call runs first, and the columns below are read from ItemInfo afterwards.
        /// Columns cast without a DBNull check throw if they hold null. Columns that are checked
        /// keep their type default, such as year 1 for DateTime, when they hold null.
        /// </summary>
        public override void GetDetail(int idSchedule, ScheduleInfo schedule, bool checkStatus)
        {
            base.GetDetail(idSchedule, schedule, checkStatus);
            schedule.Nombre = (ItemInfo["Nombre"]).ToString();
            schedule.Descripcion = (ItemInfo["Descripcion"]).ToString();
            schedule.Frecuencia = (ItemInfo["Frecuencia"]).ToString();
            schedule.IntervaloFrecuencia = (int)(ItemInfo["IntervaloFrecuencia"]);
            schedule.DiaMes = (int)(ItemInfo["DiaMes"]);
            schedule.PrimerDiaMes = (bool)(ItemInfo["PrimerDiaMes"]);
            schedule.UltimoDiaMes = (bool)(ItemInfo["UltimoDiaMes"]);
            schedule.Lunes = (bool)ItemInfo["Lunes"];
            schedule.Martes = (bool)ItemInfo["Martes"];
            schedule.Miercoles = (bool)ItemInfo["Miercoles"];
            schedule.Jueves = (bool)ItemInfo["Jueves"];
            schedule.Viernes = (bool)ItemInfo["Viernes"];
            schedule.Sabado = (bool)ItemInfo["Sabado"];
            schedule.Domingo = (bool)ItemInfo["Domingo"];
            schedule.IntervaloEjecucion = (int)(ItemInfo["IntervaloEjecucion"]);
            // HoraEjecucion is read here only when not null, but Update below sends it as is, with
            // no year check.
            if (ItemInfo["HoraEjecucion"] != DBNull.Value)
                schedule.HoraEjecucion = (DateTimeOffset)(ItemInfo["HoraEjecucion"]);

            if (ItemInfo["FechaIni"] != DBNull.Value)
                schedule.FechaIni = (DateTime)(ItemInfo["FechaIni"]);

            if (ItemInfo["FechaFin"] != DBNull.Value)
                schedule.FechaFin = (DateTime)(ItemInfo["FechaFin"]);

            if (ItemInfo["HoraIni"] != DBNull.Value)
                schedule.HoraIni = (DateTimeOffset)(ItemInfo["HoraIni"]);

            if (ItemInfo["HoraFin"] != DBNull.Value)
                schedule.HoraFin = (DateTimeOffset)(ItemInfo["HoraFin"]);

            if (ItemInfo["EvaluarHoraEjecucion"] != DBNull.Value)
                schedule.EvaluarHoraEjecucion = (bool)(ItemInfo["EvaluarHoraEjecucion"]);

            if (ItemInfo["EvaluarFechaFinal"] != DBNull.Value)
                schedule.EvaluarFechaFinal = (bool)(ItemInfo["EvaluarFechaFinal"]);
        }

        /// <summary>
        /// The parameters must be on SPUpdate before base.Update runs, since the base call uses the
        /// same SPUpdate object.
        /// </summary>
        public override ScheduleInfo Update(ScheduleInfo schedule)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = schedule.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = schedule.Descripcion;
            SPUpdate.Parameters.Add("@Frecuencia", DbType.String).Value = schedule.Frecuencia;
            SPUpdate.Parameters.Add("@IntervaloFrecuencia", DbType.Int32).Value = schedule.IntervaloFrecuencia;
            SPUpdate.Parameters.Add("@DiaMes", DbType.Int32).Value = schedule.DiaMes;
            SPUpdate.Parameters.Add("@PrimerDiaMes", DbType.Boolean).Value = schedule.PrimerDiaMes;
            SPUpdate.Parameters.Add("@UltimoDiaMes", DbType.Boolean).Value = schedule.UltimoDiaMes;
            SPUpdate.Parameters.Add("@Lunes", DbType.Boolean).Value = schedule.Lunes;
            SPUpdate.Parameters.Add("@Martes", DbType.Boolean).Value = schedule.Martes;
            SPUpdate.Parameters.Add("@Miercoles", DbType.Boolean).Value = schedule.Miercoles;
            SPUpdate.Parameters.Add("@Jueves", DbType.Boolean).Value = schedule.Jueves;
            SPUpdate.Parameters.Add("@Viernes", DbType.Boolean).Value = schedule.Viernes;
            SPUpdate.Parameters.Add("@Sabado", DbType.Boolean).Value = schedule.Sabado;
            SPUpdate.Parameters.Add("@Domingo", DbType.Boolean).Value = schedule.Domingo;
            SPUpdate.Parameters.Add("@HoraEjecucion", DbType.DateTimeOffset).Value = schedule.HoraEjecucion;
            SPUpdate.Parameters.Add("@IntervaloEjecucion", DbType.Int32).Value = schedule.IntervaloEjecucion;
            // Years up to 1900 are sent as DBNull, so a date left at its default year 1 by
            // GetDetail goes back to the database as null.
            if (schedule.FechaIni.Year > 1900)
                SPUpdate.Parameters.Add("@FechaIni", DbType.DateTime).Value = schedule.FechaIni;
            else
                SPUpdate.Parameters.Add("@FechaIni", DbType.DateTime).Value = DBNull.Value;

            if (schedule.FechaFin.Year > 1900)
                SPUpdate.Parameters.Add("@FechaFin", DbType.DateTime).Value = schedule.FechaFin;
            else
                SPUpdate.Parameters.Add("@FechaFin", DbType.DateTime).Value = DBNull.Value;

            if (schedule.HoraIni.Year > 1900)
                SPUpdate.Parameters.Add("@HoraIni", DbType.DateTimeOffset).Value = schedule.HoraIni;
            else
                SPUpdate.Parameters.Add("@HoraIni", DbType.DateTimeOffset).Value = DBNull.Value;
            if (schedule.HoraFin.Year > 1900)
                SPUpdate.Parameters.Add("@HoraFin", DbType.DateTimeOffset).Value = schedule.HoraFin;
            else
                SPUpdate.Parameters.Add("@HoraFin", DbType.DateTimeOffset).Value = DBNull.Value;

            SPUpdate.Parameters.Add("@EvaluarHoraEjecucion", DbType.Boolean).Value = schedule.EvaluarHoraEjecucion;
            SPUpdate.Parameters.Add("@EvaluarFechaFinal", DbType.Boolean).Value = schedule.EvaluarFechaFinal;

            return base.Update(schedule);
        }

        protected override bool ValidateInfo(ScheduleInfo schedule)
        {
            return base.ValidateInfo(schedule);
        }
 
        public override ScheduleInfo Create()
        {
            // Returns a blank ScheduleInfo with every field at its default value.
            return new ScheduleInfo();
        }
        #endregion
    }
}

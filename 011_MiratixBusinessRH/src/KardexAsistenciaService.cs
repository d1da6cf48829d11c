/*
 * Keeps one attendance record per employee and day and derives its status code: "D" for rest, "A"
 * for attended, "R" for late, "F" for absent and "S" for suspended. Generar grades a day from a
 * work period and its punches. The incidence methods overwrite the status by hand, and
 * EvaluarAccion turns accumulated late days into an absence or a future suspension, logged as a
 * KardexAccion. Reads and writes pass the service's Connection and Transaction to the SQL helpers,
 * so callers can group several calls in one transaction; GetIncidenciasFecha and
 * GetIncidenciasByEmpleado pass only the connection. PrintKardexAsistencia and PrintTransacciones
 * render PDF reports from embedded RDLC definitions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Data;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Status codes used across the class: "D" rest, "A" attended, "R" late, "F" absent, "S"
    /// suspended. Records flagged Manual come from incidences or actions, and Generar leaves them
    /// alone.
    /// </summary>
    public class KardexAsistenciaService : Service
    {
        #region Metodos

        /// <summary>
        /// Returns the day's stored record unchanged when one exists and is not being regenerated.
        /// Otherwise it grades the punches against the work period and saves a new record through
        /// Update. The first matching branch wins, so the order of the checks below decides the
        /// status.
        /// </summary>
        public KardexAsistenciaInfo Generar(DateTime fecha, int idEmpleado, PeriodoTrabajoInfo periodoTrabajo, ChecadaInfo checada, bool regenerar = false, bool descanso = false)
        {
            try
            {
                var result = this.GetKardexAsistenciaEmpleado(fecha, idEmpleado);

                // A manual record is never dropped here, even when regenerar is true.
                // DeleteKardexAsistencia also removes the action linked to the record, so
                // regeneration starts clean.
                if (result != null && result.Manual == false && regenerar)
                {
                    DeleteKardexAsistencia(result);

                    result = null;
                }

                if (result == null)
                {
                    // At this point result is always null, so a fresh record is built.
                    result = result ?? new KardexAsistenciaInfo();

                    if (!result.Manual)
                    {
                        result.Fecha = fecha.Date;
                        result.IdEmpleado = idEmpleado;

                        // Because || short-circuits, periodoTrabajo and checada are not read when
                        // descanso is true, so a rest day can be graded without them. A period
                        // without a schedule (IdHorario 0) also counts as rest.
                        if (descanso || periodoTrabajo.IdHorario == 0)
                        {
                            result.IdIncidencia = 0;
                            result.IdPeriodoTrabajo = 0;
                            result.Estatus = "D";
                        }
                        else
                        {
                            result.IdPeriodoTrabajo = periodoTrabajo.ID;

                            // A missing tolerance counts as 0 minutes, so any punch after the
                            // scheduled entry exceeds it.
                            int retardo = periodoTrabajo.Retardo.HasValue ? periodoTrabajo.Retardo.Value : 0;
                            int falta = periodoTrabajo.Falta.HasValue ? periodoTrabajo.Falta.Value : 0;

                            // In this mode only the presence of an entry punch matters; exit,
                            // lunch and worked time are ignored.
                            if (periodoTrabajo.TipoEvaluacion == "NO_EVALUAR_SALIDA")
                            {
                                if (checada.Entrada.HasValue)
                                    result.Estatus = "A";
                                else
                                    result.Estatus = "F";
                            }
                            else if (periodoTrabajo.Salida.HasValue && checada.Salida == null || periodoTrabajo.Entrada.HasValue && checada.Entrada == null)
                            {
                                // && binds tighter than ||, so this means a scheduled exit with no
                                // exit punch, or a scheduled entry with no entry punch. Either one
                                // is an absence.
                                result.Estatus = "F";
                            }
                            else if (checada.ComidaInicio.HasValue && !checada.ComidaFin.HasValue)
                            {
                                // A lunch that was started but never closed is graded as an
                                // absence.
                                result.Estatus = "F";
                            }
                            else if (periodoTrabajo.Entrada.HasValue && checada.Entrada.HasValue)
                            {
                                // The absence tolerance is tested before the late one. Example:
                                // entry 09:00, retardo 10, falta 30. A punch at 09:31 gives "F",
                                // 09:20 gives "R", and 09:10 gives neither, because the test is
                                // strictly greater.
                                if (checada.Entrada > DateTimeHelper.GetDateTime(fecha, periodoTrabajo.Entrada.Value).AddMinutes(falta))
                                {
                                    result.Estatus = "F";
                                }
                                else if (checada.Entrada > DateTimeHelper.GetDateTime(fecha, periodoTrabajo.Entrada.Value).AddMinutes(retardo))
                                {
                                    result.Estatus = "R";
                                }
                                else
                                {
                                    // EVALUAR_CON_ENTRADA adds a second condition to a punctual
                                    // entry: the worked time must reach the period's
                                    // TiempoLaboral, or the day is still an absence.
                                    if (periodoTrabajo.TipoEvaluacion == "EVALUAR_CON_ENTRADA")
                                    {
                                        /// Evaluar por tiempo laborado
                                        result.Estatus = (periodoTrabajo.TiempoLaboral > checada.TiempoLaborado) ? "F" : "A";
                                    }
                                    else
                                    {
                                        result.Estatus = "A";
                                    }
                                }
                            }
                            else
                            {
                                // This branch is reached only when the period has no scheduled
                                // entry time; a scheduled entry with no punch was already caught
                                // above. The day is then judged only by worked time against
                                // TiempoLaboral.
                                result.Estatus = (periodoTrabajo.TiempoLaboral > checada.TiempoLaborado) ? "F" : "A";
                            }
                        }

                        // Update inserts the record and assigns the ID returned by the stored
                        // procedure.
                        result = this.Update(result);
                    }
                }

                return result;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Non-business errors are wrapped with a Spanish message; BusinessException passes
                // through the catch above.
                throw new BusinessException("Error al generar el kardex de asistencia", ex);
            }
        }

        /// <summary>
        /// True only when the lookup returns a positive ID; a result of 0 means no record exists
        /// for that date.
        /// </summary>
        public bool ExistsKardexAsistenciaEmpleado(DateTime fecha, int idEmpleado)
        {
            var id = this.GetKardexAsistenciaEmpleadoID(fecha, idEmpleado);

            return id > 0;
        }

        /// <summary>
        /// Obtiene el último kardex de asistencia del empleado
        /// </summary>
        public KardexAsistenciaInfo GetKardexAsistenciaLast(int idEmpleado)
        {
            try
            {
                // The SQL function returns the ID of the employee's latest record; a non-positive
                // value means none exists, and null is returned.
                var fx = new FunctionSQL("RH", "fxKardexAsistenciaLast", this.Connection, this.Transaction);
                fx.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;

                var identity = (int)fx.GetScalar();

                if (identity > 0)
                {
                    return this.GetDetail(identity);
                }

                return null;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el último kardex de asistencia del empleado", ex);
            }
        }

        /// <summary>
        /// Obtener el ID del kardex de asistencia por fecha y Empleado
        /// </summary>
        public int GetKardexAsistenciaEmpleadoID(DateTime fecha, int idEmpleado)
        {
            try
            {
                // Only the date part is sent, so any time of day given for fecha matches the same
                // record.
                var fx = new FunctionSQL("RH", "fxKardexAsistenciasEmpleado", Connection, Transaction);
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;
                fx.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;

                var identity = (int)fx.GetScalar();

                return identity;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el identificador del kardex de asistencia", ex);
            }
        }

        public KardexAsistenciaInfo GetKardexAsistenciaEmpleado(DateTime fecha, int idEmpleado)
        {
            try
            {
                // Two round trips: first the ID by date and employee, then the full detail through
                // GetDetail.
                var identity = this.GetKardexAsistenciaEmpleadoID(fecha, idEmpleado);

                if (identity > 0)
                {
                    return this.GetDetail(identity);
                }

                return null;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el detalle del kardex de asistencia", ex);
            }
        }

        /// <summary>
        /// Upserts one manual record per employee listed in the incidence. Manual makes Generar
        /// keep these records instead of regenerating them. A failure on one employee stops the
        /// loop, and the employees before it stay written within the current connection or
        /// transaction.
        /// </summary>
        public void UpdateIncidenciaEmpleado(IncidenciaEmpleadoInfo incidencia)
        {
            try
            {
                incidencia.Empleados.ForEach(empleado =>
                {
                    var result = this.GetKardexAsistenciaEmpleado(incidencia.Fecha.Date, empleado.ID) ?? new KardexAsistenciaInfo();
                    result.Fecha = incidencia.Fecha;
                    result.IdEmpleado = empleado.ID;
                    result.Manual = true;
                    // An empty status makes Update copy the status from the incidence catalogue.
                    // If IdIncidencia is 0, Update throws instead.
                    result.Estatus = string.Empty;
                    result.IdIncidencia = incidencia.IdIncidencia;
                    result.Folio = incidencia.Folio;
                    result.Observaciones = incidencia.Observacion;

                    Update(result);
                });
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la incidencia de empleado", ex);
            }
        }

        /// <summary>
        /// When GetDetail finds no row it returns null, and the overload below fails on null. That
        /// error reaches the caller as the generic BusinessException.
        /// </summary>
        public void DeleteKardexAsistencia(int identity)
        {
            try
            {
                var current = this.GetDetail(identity);

                this.DeleteKardexAsistencia(current);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el kardex de asistencia del empleado", ex);
            }
        }

        /// <summary>
        /// Removes the KardexAccion tied to this record before deleting the record itself. Delete
        /// further down skips this step.
        /// </summary>
        public void DeleteKardexAsistencia(KardexAsistenciaInfo kardexAsistencia)
        {
            try
            {
                var accionSvc = new KardexAccionService(SessionID, Connection, Transaction);

                var idAccion = accionSvc.GetAccionByKardex(kardexAsistencia.ID);

                if (idAccion > 0)
                {
                    accionSvc.Delete(idAccion);
                }

                var sp = new StoredProcedure("RH", "KardexAsistenciasDEL", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32).Value = kardexAsistencia.ID;

                sp.Execute();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el kardex de asistencia del empleado", ex);
            }
        }

        /// <summary>
        /// An employee or department of 0 is sent as DBNull, which the report procedure receives as
        /// no filter on that field. Only the date part of each bound is sent.
        /// </summary>
        public byte[] PrintKardexAsistencia(int idEmpleado, int idDepartamento, DateTime fechaIni, DateTime fechaFin, bool activo, string pie)
        {
            try
            {
                var sp = new StoredProcedure("RH", "TarjetaAsistenciasRPT", Connection, Transaction);

                if (idEmpleado == 0)
                    sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = DBNull.Value;
                else
                    sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;

                if (idDepartamento == 0)
                    sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = DBNull.Value;
                else
                    sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = idDepartamento;

                sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni.Date;
                sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin.Date;
                sp.Parameters.Add("@Activo", DbType.Boolean).Value = activo;

                var dtResult = sp.GetTable();

                var localReport = new Microsoft.Reporting.WebForms.LocalReport();
                localReport.ReportEmbeddedResource = "Miratix.Business.RH.Reportes.TarjetaAsistencia.rdlc";

                var parameters = new List<Microsoft.Reporting.WebForms.ReportParameter>();
                // The header dates are written with es-MX culture as two-digit day, Spanish month
                // name and four-digit year, joined by "de".
                parameters.Add(new Microsoft.Reporting.WebForms.ReportParameter("FechaIni", fechaIni.ToString("dd 'de' MMMM 'de' yyyy", new System.Globalization.CultureInfo("es-MX"))));
                parameters.Add(new Microsoft.Reporting.WebForms.ReportParameter("FechaFin", fechaFin.ToString("dd 'de' MMMM 'de' yyyy", new System.Globalization.CultureInfo("es-MX"))));
                parameters.Add(new Microsoft.Reporting.WebForms.ReportParameter("Pie", pie ?? string.Empty));

                // The data source name must match the dataset name inside the embedded report
                // definition, or the report has no rows to bind.
                localReport.DataSources.Add(new Microsoft.Reporting.WebForms.ReportDataSource("TarjetaAsistencias", dtResult));
                localReport.SetParameters(parameters);
                localReport.Refresh();

                Microsoft.Reporting.WebForms.Warning[] warnings = null;
                string mimeType = string.Empty;
                string encoding = string.Empty;
                string extension = string.Empty;
                // Device settings for the PDF renderer: letter page, 8.5 by 11 inches, with top
                // and left margins only.
                string outputFormat = "<DeviceInfo>" +
                    "  <OutputFormat>PDF</OutputFormat>" +
                    "  <PageWidth>8.5in</PageWidth>" +
                    "  <PageHeight>11in</PageHeight>" +
                    "  <MarginTop>0.5in</MarginTop>" +
                    "  <MarginLeft>0.35in</MarginLeft>" +
                    "  <MarginRight>0.0in</MarginRight>" +
                    "  <MarginBottom>0.0in</MarginBottom>" +
                    "</DeviceInfo>";
                string[] streamids = null;

                var result = localReport.Render("PDF", outputFormat, out mimeType, out encoding, out extension, out streamids, out warnings);

                // Dispose runs only after a successful Render; an exception skips it and goes to
                // the catch blocks.
                localReport.Dispose();

                return result;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al imprimir la tarjeta de asistencias", ex);
            }
        }

        /// <summary>
        /// Same pipeline as PrintKardexAsistencia, but with the transactions procedure, report
        /// definition and "Transacciones" data source.
        /// </summary>
        public byte[] PrintTransacciones(int idEmpleado, int idDepartamento, DateTime fechaIni, DateTime fechaFin, bool activo, string pie)
        {
            try
            {
                var sp = new StoredProcedure("RH", "TransaccionesRPT", Connection, Transaction);

                if (idEmpleado == 0)
                    sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = DBNull.Value;
                else
                    sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;

                if (idDepartamento == 0)
                    sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = DBNull.Value;
                else
                    sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = idDepartamento;

                sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni.Date;
                sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin.Date;
                sp.Parameters.Add("@Activo", DbType.Boolean).Value = activo;

                var dtResult = sp.GetTable();

                var localReport = new Microsoft.Reporting.WebForms.LocalReport();
                localReport.ReportEmbeddedResource = "Miratix.Business.RH.Reportes.Transacciones.rdlc";

                var parameters = new List<Microsoft.Reporting.WebForms.ReportParameter>();
                parameters.Add(new Microsoft.Reporting.WebForms.ReportParameter("FechaIni", fechaIni.ToString("dd 'de' MMMM 'de' yyyy", new System.Globalization.CultureInfo("es-MX"))));
                parameters.Add(new Microsoft.Reporting.WebForms.ReportParameter("FechaFin", fechaFin.ToString("dd 'de' MMMM 'de' yyyy", new System.Globalization.CultureInfo("es-MX"))));
                parameters.Add(new Microsoft.Reporting.WebForms.ReportParameter("Pie", pie ?? string.Empty));

                localReport.DataSources.Add(new Microsoft.Reporting.WebForms.ReportDataSource("Transacciones", dtResult));
                localReport.SetParameters(parameters);
                localReport.Refresh();

                Microsoft.Reporting.WebForms.Warning[] warnings = null;
                string mimeType = string.Empty;
                string encoding = string.Empty;
                string extension = string.Empty;
                string outputFormat = "<DeviceInfo>" +
                    "  <OutputFormat>PDF</OutputFormat>" +
                    "  <PageWidth>8.5in</PageWidth>" +
                    "  <PageHeight>11in</PageHeight>" +
                    "  <MarginTop>0.5in</MarginTop>" +
                    "  <MarginLeft>0.35in</MarginLeft>" +
                    "  <MarginRight>0.0in</MarginRight>" +
                    "  <MarginBottom>0.0in</MarginBottom>" +
                    "</DeviceInfo>";
                string[] streamids = null;

                var result = localReport.Render("PDF", outputFormat, out mimeType, out encoding, out extension, out streamids, out warnings);

                localReport.Dispose();

                return result;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al imprimir las transacciones", ex);
            }
        }

        /// <summary>
        /// Loads the employee's records between two dates and attaches the cached incidence detail
        /// to each row that has one. Update reads that attached detail to decide whether to look up
        /// a status.
        /// </summary>
        public List<KardexAsistenciaInfo> GetKardexAsistencia(int idEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                var sp = new StoredProcedure("RH", "KardexAsistenciasEmpleado", Connection, Transaction);

                sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni.Date;
                sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin.Date;

                var dt = sp.GetTable();

                // ToList maps the table columns onto KardexAsistenciaInfo properties.
                var result = dt.ToList<KardexAsistenciaInfo>();

                ///Obtener la información de la incidencia
                result.ForEach(item =>
                {
                    if (item.IdIncidencia > 0)
                    {
                        var incidenciaSvc = new IncidenciaService(this.SessionID, this.Connection, this.Transaction);
                        item.Incidencia = incidenciaSvc.GetDetailFromCache(item.IdIncidencia);

                    }
                });

                return result;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el kardex de asistencia", ex);
            }
        }

        /// <summary>
        /// Applies a batch edited elsewhere. "DELETED" rows go through DeleteKardexAsistencia,
        /// which also drops linked actions. "UNCHANGED" rows are skipped. Any other State is saved
        /// through Update. Items are handled in list order, and the first failure stops the rest.
        /// </summary>
        public void UpdateKardexAsistencia(List<KardexAsistenciaInfo> incidencias)
        {
            try
            {
                incidencias.ForEach(item =>
                {
                    if (item.State == "DELETED")
                    {
                        this.DeleteKardexAsistencia(item.ID);
                    }
                    else if (item.State != "UNCHANGED")
                    {
                        this.Update(item);
                    }
                });
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el kardex de asistencias del empleado", ex);
            }
        }

        /// <summary>
        /// Obtener los tipos de estatus para el kardex de asistencia
        /// </summary>
        public DataTable GetKardexEstatus()
        {
            try
            {
                // Returns the catalogue of status codes as a raw table.
                var fx = new FunctionSQL("RH", "fxKardexEstatus", this.Connection, this.Transaction);
                return fx.GetTable();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los estatus del kardex", ex);
            }
        }

        /// <summary>
        /// Obtiene las incidencias de la fecha seleccionada
        /// </summary>
        public DataTable GetIncidenciasFecha(int idSucursal, DateTime fecha)
        {
            try
            {
                // Runs without the service transaction and sends fecha with its time part. Only
                // the generic catch is present, so a BusinessException raised inside is wrapped
                // again.
                var fx = new FunctionSQL("RH", "fxGetIncidenciasFecha", this.Connection);
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;

                return fx.GetTable();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las incidencias de los empleados", ex);
            }
        }

        #endregion Metodos

        #region Acciones

        /// <summary>
        /// Loads the record by ID and evaluates it; a missing record fails inside the overload and
        /// is wrapped here.
        /// </summary>
        public void EvaluarAccion(int idKardexAsistencia)
        {
            try
            {
                var kardex = this.GetDetail(idKardexAsistencia);

                this.EvaluarAccion(kardex);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al evaluar la acción del kardex de asistencia", ex);
            }
        }

        /// <summary>
        /// No try/catch here, so errors reach the caller unchanged. Resolves the shift, undoes any
        /// earlier action for this date, and then acts only on late days. It counts late days
        /// inside a window of habitual working days and, when the count reaches the shift
        /// threshold, writes an absence or a suspension and logs the action.
        /// </summary>
        public void EvaluarAccion(KardexAsistenciaInfo kardex)
        {

            TurnoInfo turno = null;
            var periodoSvc = new PeriodoTrabajoService(SessionID, Connection, Transaction);
            // The work period is loaded only when it is not attached yet and the record has one.
            if (kardex.PeriodoTrabajo == null && kardex.IdPeriodoTrabajo > 0)
            {
                kardex.PeriodoTrabajo = periodoSvc.GetDetail(kardex.IdPeriodoTrabajo);
            }
            var turnoSvc = new TurnoService(SessionID, Connection, Transaction);
            // The shift comes from the work period first; the employee's own shift is the
            // fallback.
            if(kardex?.PeriodoTrabajo?.IdTurno > 0)
            {
                turno = turnoSvc.GetDetailFromCache(kardex.PeriodoTrabajo.IdTurno);
            }
            else
            {
                var empleadoSvc = new EmpleadoService(SessionID, Connection, Transaction);
                var empleado = empleadoSvc.GetDetailFromCache(kardex.IdEmpleado);

                if(empleado.IdTurno > 0)
                {
                    turno = turnoSvc.GetDetailFromCache(empleado.IdTurno);
                }
            }

            //Precondiciones: turno no es NULL
            if (turno == null)
            {
                throw new BusinessException("El empleado y el periodo de trabajo no cuenta con un turno asignado");
            }
            //Evaluamos la acción solo cuando el turno maneje ese parámetro
            if (turno.Accion == "N") return;

            // Returns early when the shift's Accion is "N"; every other value goes on to the
            // action logic.
            var KardexAccionSvc = new KardexAccionService(SessionID, Connection, Transaction);

            var accionPrev = KardexAccionSvc.GetAccionFecha(kardex.IdEmpleado, kardex.Fecha);

            if (accionPrev != null)
            {
                // If an earlier action covers a late day on this date, the action and the record
                // it generated are both deleted, so re-evaluating the day does not apply the
                // action twice. The plain Delete is used for the generated record.
                var retardo = accionPrev.Retardos.Where(r => r.FechaRetardo.Date == kardex.Fecha.Date).FirstOrDefault();

                if (retardo != null)
                {
                    KardexAccionSvc.Delete(accionPrev.ID);
                    Delete(accionPrev.IdKardexGenerado);

                    accionPrev = null;
                }
            }

            // Only a late day can trigger an action; for any other status, the undo above is the
            // only effect.
            if (kardex.Estatus != "R") return;

            DateTime fechaIni = kardex.Fecha;
            DateTime fechaFin = kardex.Fecha;

            int contador = 0;
            //Obtenemos los días habituales de trabajo
            CalendarioLaboral calendario = turnoSvc.GetCalendarioHorario(turno, kardex.Fecha.Date.AddMonths(-6), kardex.Fecha.AddMonths(6).Date, 1);

            //Obtenemos las fechas habituales del turno
            //Obtenemos la fecha inicial y final del cálculo de la acción por acumulado de retardos
            calendario.Fechas.Where(f => f.Fecha.Date < kardex.Fecha.Date).ToList().OrderByDescending(o => o.Fecha).ToList().ForEach(fecha =>
            {
                // Walks earlier days from newest to oldest and moves fechaIni back on each working
                // day with a schedule, until PeriodoDias days are counted. Example: PeriodoDias 3,
                // with qualifying days D-1, D-2 and D-4 (D-3 not habil), gives fechaIni D-4 and a
                // window from D-4 to D. With no qualifying day, fechaIni stays at D.
                if(contador < turno.PeriodoDias)
                {
                    if(fecha.Habil && fecha.IdHorario > 0)
                    {
                        fechaIni = fecha.Fecha;
                        contador++;
                    }
                }
            });

            // The window runs from fechaIni to the evaluated day (fechaFin), so the day itself is
            // part of the count.
            var asistencias = this.GetKardexAsistencia(kardex.IdEmpleado, fechaIni, fechaFin);

            ///Obtenemos los retardos registrados por empleado
            List<KardexAccionRetardoInfo> retardos = new List<KardexAccionRetardoInfo>();
            asistencias.ForEach(r =>
            {
                // Late days whose date already has an action are left out of the count.
                if (r.Estatus == "R" && !KardexAccionSvc.IsAccionFecha(r.IdEmpleado, r.Fecha))
                {
                    KardexAccionRetardoInfo par = new KardexAccionRetardoInfo();
                    par.FechaRetardo = r.Fecha;

                    retardos.Add(par);
                }
            });

            // The action fires when the uncounted late days reach the shift's Retardos threshold.
            if (retardos.Count >= turno.Retardos)
            {
                var result = new KardexAccionInfo();
                result.IdTurno = turno.Identity;
                result.IdEmpleado = kardex.IdEmpleado;
                result.Fecha = kardex.Fecha;
                result.FechaIni = fechaIni;
                result.FechaFin = fechaFin;
                result.PeriodoDias = turno.PeriodoDias;
                result.Accion = turno.Accion;
                result.DiasAccion = turno.DiasAccion;

                ///Tomamos la ultima asistencia del último retardo para obtener las fechas de acción
                if (turno.Accion == "F")
                {
                    // With Accion "F", the newest late record in the window is rewritten as an
                    // absence with an explanatory note. That same record becomes the generated
                    // record of the action.
                    var asistencia = asistencias.Where(r => r.Estatus == "R").OrderByDescending(r => r.Fecha).FirstOrDefault();
                    asistencia.Estatus = "F";
                    asistencia.Observaciones = "Falta calculada por el acumulado de retardos entre las fechas " + fechaIni.ToString("dd-MM-yy") + " y la fecha " + fechaFin.ToString("dd-MM-yy")
                        + " cantidad de retardos " + retardos.Count;
                    Update(asistencia); ///Generamos la falta en el kardex de asistencias del empleado

                    result.FechaAccion = asistencia.Fecha;
                    result.IdKardexGenerado = asistencia.ID;
                }
                else if (turno.Accion == "R")
                {
                    // With Accion "R", the suspension day is picked from working days with a
                    // schedule that fall after the last late day and strictly after today, and
                    // that the shift allows for actions.
                    var asistencia = asistencias.Where(r => r.Estatus == "R").OrderByDescending(r => r.Fecha).FirstOrDefault();
                    DateTime? fechaSuspension = null;

                    var fechas = calendario.Fechas.Where(f => f.IdHorario > 0
                        && f.Habil
                        && f.Fecha > asistencia.Fecha
                        && f.Fecha > DateTime.Now.Date
                        && turno.IsDiaAccionPermitido(f.Fecha)).ToList();

                    // With enough candidates, the DiasAccion-th one is taken (1-based): DiasAccion
                    // 3 picks fechas[2], and 0 picks the first.
                    if (fechas.Count >= turno.DiasAccion)
                    {
                        if (turno.DiasAccion > 0)
                            fechaSuspension = fechas[turno.DiasAccion - 1].Fecha;
                        else
                            fechaSuspension = fechas.FirstOrDefault()?.Fecha;

                        //Verificar que no exista registrada una suspensión
                        while (fechaSuspension.HasValue)
                        {
                            var asisSuspendido = this.GetKardexAsistenciaEmpleado(fechaSuspension.Value, kardex.IdEmpleado);

                            if (asisSuspendido?.Estatus == "S")
                            {

                                fechaSuspension = fechas.Where(f => f.Fecha > fechaSuspension.Value).FirstOrDefault()?.Fecha;
                            }
                            else break;
                        }
                    }
                    else
                    {
                        // When there are fewer candidates than DiasAccion, the latest candidate is
                        // used, if any exists.
                        var fechaSuspension2 = fechas.LastOrDefault()?.Fecha;

                        if (fechaSuspension2.HasValue)
                            fechaSuspension = fechaSuspension2.Value;
                    }

                    // With no usable date, nothing is written and no action is logged. Any earlier
                    // action removed above stays removed.
                    if (!fechaSuspension.HasValue) return;

                    //Buscamos si existe un registro en la fecha de suspensión para eliminarlo
                    var asisSusp = this.GetKardexAsistenciaEmpleado(fechaSuspension.Value, kardex.IdEmpleado);

                    // An existing record on the suspension date is replaced. The plain Delete
                    // leaves any action tied to that record in place.
                    if (asisSusp != null)
                    {
                        this.Delete(asisSusp.ID);
                    }

                    // The suspension is saved as Manual so that Generar does not overwrite it
                    // later.
                    var result2 = new KardexAsistenciaInfo();
                    result2.IdEmpleado = kardex.IdEmpleado;
                    result2.Fecha = fechaSuspension.Value;
                    result2.Manual = true;
                    result2.Estatus = "S";
                    result2.Observaciones = "Falta calculada por el acumulado de retardos entre las fechas " + fechaIni.ToString("dd-MM-yy") + " y la fecha " + fechaFin.ToString("dd-MM-yy")
                        + " cantidad de retardos " + retardos.Count;
                    Update(result2); ///Generamos una suspensión en el kardex de asistencias del empleado

                    result.FechaAccion = result2.Fecha;
                    result.IdKardexGenerado = result2.ID;
                }

                // Logs the action with its window, the shift settings, the action date and the
                // generated record, so a later evaluation of the same date can find it and undo
                // it.
                KardexAccionSvc.Update(result);

            }
        }

        /// <summary>
        /// Runs without the service transaction and passes both bounds with their time parts.
        /// </summary>
        public DataTable GetIncidenciasByEmpleado(int idEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            try
            {
                var fx = new FunctionSQL("RH", "fxIncidenciasEmpleadoLST", this.Connection);
                fx.Parameters.Add("@IdEmpleado", DbType.Int32).Value = idEmpleado;
                fx.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni;
                fx.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin;

                return fx.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las incidencias del empleado", ex);
            }
        }

        /// <summary>
        /// Each row needs Fecha, IdEmpleado and IdIncidencia columns; Folio and Observaciones are
        /// optional and default to empty text. Values are converted through their text form, so the
        /// date must parse under the current culture. There is no try/catch here, so any conversion
        /// error stops the loop with the rows already saved.
        /// </summary>
        public void UpdateIncidenciasByEmpleado(DataTable incidencias)
        {
            foreach (DataRow row in incidencias.Rows)
            {
                var result = this.GetKardexAsistenciaEmpleado(Convert.ToDateTime(row["Fecha"].ToString()), Convert.ToInt32(row["IdEmpleado"].ToString())) ?? new KardexAsistenciaInfo();
                result.Fecha = Convert.ToDateTime(row["Fecha"].ToString());
                result.IdEmpleado = Convert.ToInt32(row["IdEmpleado"].ToString());
                result.Manual = true;
                // An empty status makes Update copy the status from the incidence catalogue, as in
                // UpdateIncidenciaEmpleado.
                result.Estatus = string.Empty;
                result.IdIncidencia = Convert.ToInt32(row["IdIncidencia"].ToString());
                result.Folio = !incidencias.Columns.Contains("Folio") ? "" : row["Folio"].ToString();
                result.Observaciones = !incidencias.Columns.Contains("Observaciones") ? "" : row["Observaciones"].ToString();
                result = this.Update(result);
            }
        }

        #endregion Acciones


        #region Methods
        #region Constructors
        /// <summary>
        /// Every constructor ends in the base Service constructor; the shorter ones pass null for
        /// the transaction, or for both the connection and the transaction.
        /// </summary>
        public KardexAsistenciaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction)
        { }

        public KardexAsistenciaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        { }

        public KardexAsistenciaService(Guid sessionID) : this(sessionID, null, null)
        { }
        #endregion
        #region Detail
        /// <summary>
        /// Queries as the session's current user. Returns null when no row comes back, and Single
        /// throws if more than one row comes back. The ID is set from the argument rather than from
        /// the table.
        /// </summary>
        public KardexAsistenciaInfo GetDetail(int identity)
        {
            FunctionSQL fx = new FunctionSQL("RH", "fxKardexAsistenciasSEL", Connection, Transaction);
            fx.Parameters.Add("@ID", DbType.Int32).Value = identity;
            fx.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;

            DataTable dtResult = fx.GetTable();

            if (dtResult.Rows.Count == 0)
                return null;

            var result = dtResult.ToList<KardexAsistenciaInfo>().Single();

            result.ID = identity;

            return result;
        }
        #endregion
        #region Update
        public KardexAsistenciaInfo Update(KardexAsistenciaInfo info)
        {
            // Status resolution: when an incidence is set, the status is empty and no incidence
            // detail is attached, the catalogue status is copied in. When there is neither an
            // incidence nor a status, the call is rejected. Estatus must not be null, because Trim
            // is called on it.
            if (info.IdIncidencia > 0 && info.Estatus.Trim() == string.Empty)
            {
                if (info.Incidencia == null)
                {
                    var incidenciaSvc = new IncidenciaService(SessionID, Connection, Transaction);
                    var incidencia = incidenciaSvc.GetDetailFromCache(info.IdIncidencia);

                    info.Estatus = incidencia.Estatus;
                }
            }
            else if (info.IdIncidencia == 0 && info.Estatus.Trim() == string.Empty)
            {
                throw new BusinessException("No se ha especificado un estatus de la incidencia");
            }

            StoredProcedure SP = new StoredProcedure("RH", "KardexAsistenciasUPD", this.Connection, this.Transaction);

            // The ID is sent in and read back after Execute, so a new record comes out of this
            // method with the ID the procedure assigned.
            SP.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = info.ID;
            SP.Parameters.Add("@Fecha", DbType.DateTime).Value = info.Fecha.Date;
            SP.Parameters.Add("@IdEmpleado", DbType.Int32).Value = info.IdEmpleado;
            SP.Parameters.Add("@IdPeriodoTrabajo", DbType.Int32).Value = info.IdPeriodoTrabajo;
            SP.Parameters.Add("@Estatus", DbType.String).Value = info.Estatus;
            SP.Parameters.Add("@IdIncidencia", DbType.Int32).Value = info.IdIncidencia;
            SP.Parameters.Add("@Folio", DbType.String).Value = info.Folio;
            SP.Parameters.Add("@Observaciones", DbType.String).Value = info.Observaciones;
            SP.Parameters.Add("@Manual", DbType.Boolean).Value = info.Manual;
            // The audit fields take the user and workstation from the current session.
            SP.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
            SP.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
            SP.Execute();

            info.ID = (int)SP.Parameters["@ID"].Value;

            return info;

        }
        #endregion
        #region Delete
        /// <summary>
        /// Deletes only the attendance row; any KardexAccion pointing at it is left in place,
        /// unlike DeleteKardexAsistencia.
        /// </summary>
        public void Delete(int identity)
        {
            StoredProcedure SP = new StoredProcedure("RH", "KardexAsistenciasDEL", this.Connection, this.Transaction);
            SP.Parameters.Add("@ID", DbType.Int32).Value = identity;
            SP.Execute();
        }
        #endregion
        #region Search
        /// <summary>
        /// Each search entry point first normalizes the date condition and then queries the
        /// incidences list function with the local cache turned off.
        /// </summary>
        public int GetTotalRecords(int idBranch, Kernel.Search.SearchConditionCollection conditions)
        {
            UpdateConditions(conditions);
            Kernel.Search.SearchManager SearchManager = new Kernel.Search.SearchManager(this.SessionID, this.Connection, this.Transaction);
            SearchManager.UseLocalCache = false;
            return SearchManager.GetTotalRecords("RH.fxIncidenciasEmpleadosLST", idBranch, conditions);
        }

        public int GetNumberOfPages(int idBranch, Kernel.Search.SearchConditionCollection conditions)
        {
            UpdateConditions(conditions);
            Kernel.Search.SearchManager SearchManager = new Kernel.Search.SearchManager(this.SessionID, this.Connection, this.Transaction);
            SearchManager.UseLocalCache = false;
            return SearchManager.GetNumberOfPages("RH.fxIncidenciasEmpleadosLST", idBranch, conditions);
        }

        public DataTable Search(int idBranch, Kernel.Search.SearchConditionCollection conditions, Kernel.Search.SortOrderCollection sortOrder, int page, int pageSize)
        {
            UpdateConditions(conditions);
            Kernel.Search.SearchManager SearchManager = new Kernel.Search.SearchManager(this.SessionID, this.Connection, this.Transaction);
            SearchManager.UseLocalCache = false;
            return SearchManager.Search("RH.fxIncidenciasEmpleadosLST", idBranch, conditions, sortOrder, page, pageSize);
        }

        /// <summary>
        /// Only the first condition whose Field is exactly "fecha" is changed. Its value is cut to
        /// midnight and must already be a DateTime, or the cast throws.
        /// </summary>
        private void UpdateConditions(Kernel.Search.SearchConditionCollection conditions)
        {
            var condicionFecha = conditions.Where(c => c.Field == "fecha").FirstOrDefault();

            if (condicionFecha != null)
                condicionFecha.Value = ((DateTime)condicionFecha.Value).Date;
        }
        #endregion
        #endregion
    }
}

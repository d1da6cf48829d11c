/*
 * Keeps kardex evaluation runs in the database and drives their processing. Update saves the
 * header, then each detail row marked ADDED or MODIFIED, and returns a copy read back through
 * GetDetail. Enqueue with an employee and a date saves a one-day evaluation and queues a job that
 * carries its ID. ProcesarTransacciones builds detail rows for one employee or for the employees
 * GetEmpleados returns, then generates period, clock-in and kardex data for each row. A row that
 * fails keeps its error instead of stopping the run, and the whole evaluation is then saved
 * through Update. The three search methods share LoadConditions, which turns a "fecha" condition
 * into an @Fecha parameter. Every database call uses the constructor's connection and transaction,
 * and every service created here receives them too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;

namespace Miratix.Business.RH
{
    public class EvaluacionKardexService : Service
    {
        #region Constructors

        /// <summary>
        /// The two shorter constructors chain here. One passes null for the transaction, and the
        /// other passes null for both the connection and the transaction.
        /// </summary>
        public EvaluacionKardexService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        {

        }

        public EvaluacionKardexService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public EvaluacionKardexService(Guid sessionID)
            : this(sessionID, null, null) { }

        #endregion

        #region Public Methods
        /// <summary>
        /// Reads one evaluation header through fxEvaluacionesKardexSEL, filtered by ID and the
        /// current user, and then attaches its detail rows.
        /// </summary>
        public EvaluacionKardexInfo GetDetail(int identity)
        {
            FunctionSQL function = new FunctionSQL("RH", "fxEvaluacionesKardexSEL", Connection, Transaction);
            function.Parameters.Add("@ID", DbType.Int32).Value = identity;
            function.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;

            DataTable dataTable = function.GetTable();

            // An empty result raises a BusinessException that names the requested ID, so callers
            // never receive a blank info.
            if (dataTable.Rows.Count == 0)
                throw new BusinessException("No se encontró la evluación de kardex con el identificador" + identity);

            // Single() throws if the function returns more than one row. That exception is not
            // wrapped in a BusinessException here.
            EvaluacionKardexInfo info = DataTableUtils.ToList<EvaluacionKardexInfo>(dataTable).Single();
            // The ID comes from the argument, not from the mapped row.
            info.ID = identity;

            // Consulta el detalle
            info.Details = GetEvaluacionDetail(info.ID);

            return info;
        }

        /// <summary>
        /// Saves the header and then its changed detail rows, and returns a copy freshly read back
        /// from the database. The object passed in is not the one returned.
        /// </summary>
        public EvaluacionKardexInfo Update(EvaluacionKardexInfo info)
        {
            StoredProcedure sp = new StoredProcedure("RH", "EvaluacionesKardexUPD", Connection, Transaction);
            // @ID is InputOutput, and the value the procedure leaves in it is read back below.
            // Enqueue passes a new info whose ID is the default 0 and then relies on the ID
            // returned here.
            sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = info.ID;
            // Both dates are sent without their time part.
            sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = info.FechaIni.Date;
            sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = info.FechaFin.Date;
            sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = info.IdEmpleado;
            sp.Parameters.Add("@IdChecador", DbType.Int32).Value = info.IdChecador;
            sp.Parameters.Add("@IdDepartamento", DbType.Int32).Value = info.IdDepartamento;
            sp.Parameters.Add("@IdHorario", DbType.Int32).Value = info.IdHorario;
            sp.Parameters.Add("@IdTurno", DbType.Int32).Value = info.IdTurno;
            sp.Parameters.Add("@RegenerarPeriodo", DbType.Boolean).Value = info.RegenerarPeriodo;
            sp.Parameters.Add("@RegenerarChecada", DbType.Boolean).Value = info.RegenerarChecada;
            sp.Parameters.Add("@RegenerarKardex", DbType.Boolean).Value = info.RegenerarKardex;
            sp.Parameters.Add("@Estatus", DbType.String).Value = info.Estatus;
            sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = info.IdBranch;
            sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
            sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
            sp.Execute();

            info.ID = (int)sp.Parameters["@ID"].Value;

            // Only rows in state ADDED or MODIFIED are written. Every other row is left as it is
            // stored.
            info.Details.ForEach((item) =>
            {
                if (item.State == "ADDED" || item.State == "MODIFIED")
                    UpdateDetail(info.ID, item);
            });

            // Re-reading goes through GetDetail, so it throws if the function does not return the
            // saved evaluation for the current user.
            return GetDetail(info.ID);
        }

        public int GetTotalRecords(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            // Local caching is switched off on the manager for this query.
            manager.UseLocalCache = false;

            SearchConditionCollection actualConditions = LoadConditions(conditions, parameters);
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return manager.GetTotalRecords("RH.fxEvaluacionesKardexFecha", parameters, idBranch, actualConditions);
        }

        public int GetNumberOfPages(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;
            SearchConditionCollection actualConditions = LoadConditions(conditions, parameters);
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return manager.GetNumberOfPages("RH.fxEvaluacionesKardexFecha", parameters, idBranch, actualConditions);
        }

        public DataTable Search(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;

            SearchConditionCollection actualConditions = LoadConditions(conditions, parameters);
            parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return manager.Search("RH.fxEvaluacionesKardexFecha", parameters, idBranch, actualConditions, sortOrder, page, pageSize);
        }

        private SearchConditionCollection LoadConditions(SearchConditionCollection conditions, SearchManager.SearchParameterCollection parameters)
        {
            if (conditions != null)
            {
                SearchCondition fechaCondition = conditions.Where(c => c.Field == "fecha").FirstOrDefault();
                if (fechaCondition != null)
                {
                    // The condition's value must be a DateTime, or this cast throws.
                    DateTime fecha = (DateTime)fechaCondition.Value;
                    parameters.Add("@Fecha", DbType.DateTime).Value = fecha.Date;

                    var actualConditions = new SearchConditionCollection();
                    // Only the first "fecha" condition feeds @Fecha, but every condition with that
                    // exact, case-sensitive field name is dropped.
                    conditions.ForEach(item =>
                    {
                        if (item.Field != "fecha")
                            actualConditions.Add(item);
                    });
                    return actualConditions;
                }
            }
            return conditions;
        }


        public void UpdateDetail(int idEvaluacionKadex, EvaluacionKardesDetItem item)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("RH", "EvaluacionesKardexDetUPD", Connection, Transaction);
                sp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                sp.Parameters.Add("@IdEvaluacionKardex", DbType.Int32).Value = idEvaluacionKadex;
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = item.Fecha;
                sp.Parameters.Add("@IdEmpleado", DbType.Int32).Value = item.IdEmpleado;

                // A null Estatus or a null clock time is sent as DBNull.Value, not as a null .NET
                // value.
                if (item.Estatus == null)    
                    sp.Parameters.Add("@Estatus", DbType.String).Value = DBNull.Value;
                else
                    sp.Parameters.Add("@Estatus", DbType.String).Value = item.Estatus;

                sp.Parameters.Add("@IdIncidencia", DbType.Int32).Value = item.IdIncidencia;

                // On non-working days ProcesarTransacciones leaves Entrada, Salida and the meal
                // times null, so this is the usual path for those days.
                if(item.Entrada != null)
                    sp.Parameters.Add("@Entrada", DbType.DateTime).Value = item.Entrada;
                else
                    sp.Parameters.Add("@Entrada", DbType.DateTime).Value = DBNull.Value;

                if (item.Salida != null)
                    sp.Parameters.Add("@Salida", DbType.DateTime).Value = item.Salida;
                else
                    sp.Parameters.Add("@Salida", DbType.DateTime).Value = DBNull.Value;

                if (item.ComidaInicio != null)
                    sp.Parameters.Add("@ComidaInicio", DbType.DateTime).Value = item.ComidaInicio;
                else
                    sp.Parameters.Add("@ComidaInicio", DbType.DateTime).Value = DBNull.Value;

                if (item.ComidaFin != null)
                    sp.Parameters.Add("@ComidaFin", DbType.DateTime).Value = item.ComidaFin;
                else
                    sp.Parameters.Add("@ComidaFin", DbType.DateTime).Value = DBNull.Value;

                sp.Parameters.Add("@Error", DbType.Boolean).Value = item.Error;
                sp.Parameters.Add("@ErrorText", DbType.String).Value = item.ErrorText;
                sp.Execute();

                item.ID = (int)sp.Parameters["@ID"].Value;
            }
            catch (BusinessException ex)
            {
                // BusinessExceptions pass through as they are. Any other failure is wrapped with a
                // message about the detail update.
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el detalle de la evalaución de transacciones", ex);
            }
        }

        /// <summary>
        /// Lists the detail rows of one evaluation through fxEvaluacionesKardexDetLST, mapped into
        /// EvaluacionKardesDetItem objects.
        /// </summary>
        public List<EvaluacionKardesDetItem> GetEvaluacionDetail(int idEvaluacionKadex)
        {
            try
            {
                FunctionSQL function = new FunctionSQL("RH", "fxEvaluacionesKardexDetLST", Connection, Transaction);
                function.Parameters.Add("@IdEvaluacionKardex", DbType.Int32).Value = idEvaluacionKadex;
                DataTable dataTable = function.GetTable();
                return DataTableUtils.ToList<EvaluacionKardesDetItem>(dataTable);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los detalles de la evaluación", ex);
            }
        }

        /// <summary>
        /// Loads the evaluation through GetDetail, then attaches the employee to every detail row.
        /// The incidence is attached only when IdIncidencia is greater than 0, so rows with 0 keep
        /// Incidencia unset.
        /// </summary>
        public EvaluacionKardexInfo GetDetailDescription(int idEvaluacionKadex)
        {
            try
            {
                var info = this.GetDetail(idEvaluacionKadex);
                info.Details.ForEach(detail =>
                {
                    // A new EmpleadoService is created for each row, always on the same session,
                    // connection and transaction.
                    EmpleadoService empleadoService = new EmpleadoService(SessionID, Connection, Transaction);
                    detail.Empleado = empleadoService.GetDetailFromCache(detail.IdEmpleado);

                    if (detail.IdIncidencia > 0)
                    {
                        IncidenciaService incidenciaService = new IncidenciaService(SessionID, Connection, Transaction);
                        detail.Incidencia = incidenciaService.GetDetailFromCache(detail.IdIncidencia);
                    }
                });
                return info;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el detalle de la evaluación", ex);
            }
        }

        /// <summary>
        /// Builds a single-day evaluation in which FechaIni and FechaFin are both fecha. By default
        /// the clock-ins and the kardex are regenerated and the work period is not. The evaluation
        /// is saved first, so it has an ID before the job is queued.
        /// </summary>
        public void Enqueue(int idEmpleado, DateTime fecha, bool regenerarChecada = true, bool regenerarKadex = true, bool regenerarPeriodo = false)
        {
            try
            {
                EvaluacionKardexInfo eval = new EvaluacionKardexInfo();
                eval.IdEmpleado = idEmpleado;
                eval.FechaIni = fecha;
                eval.FechaFin = fecha;
                eval.RegenerarChecada = regenerarChecada;
                eval.RegenerarKardex = regenerarKadex;
                eval.RegenerarPeriodo = regenerarPeriodo;
                // Filters such as IdChecador or IdDepartamento stay at their defaults and are sent
                // that way. The returned copy replaces eval, so the job gets the ID the database
                // returned.
                eval = this.Update(eval);
                this.Enqueue(eval);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la tarea de evaluación de kardex", ex);
            }
        }
        #endregion
   

        /// <summary>
        /// Queues a job of type "RH_EVALAUCION_KARDEX" scheduled for now. Its only reference is the
        /// evaluation ID as text, and its parameters are empty. info.ID must already be set; a new
        /// unsaved info would queue the reference "0".
        /// </summary>
        public void Enqueue(EvaluacionKardexInfo info)
        {
            try
            {
                JobService service = new JobService(Session.SessionID, Connection, Transaction);
                Job job = new Job();
                job.ReferenceDate = DateTime.Now;
                job.Parameters = String.Empty;
                job.Reference = info.ID.ToString();
                job.ScheduleDate = DateTimeOffset.Now;
                service.EnqueueJob("RH_EVALAUCION_KARDEX", job);
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al encolar la evalaución del kardex", ex);
            }
        }

        /// <summary>
        /// If IdEmpleado is positive, one detail row is added for that employee on fecha's date.
        /// Otherwise one row is added for each employee GetEmpleados returns. Each ADDED row is
        /// then evaluated and the result saved through Update.
        /// </summary>
        public EvaluacionKardexInfo ProcesarTransacciones(EvaluacionKardexInfo info, DateTime fecha)
        {
            try
            {
                if (info.IdEmpleado > 0)
                {
                    var detail = new EvaluacionKardesDetItem() { IdEmpleado = info.IdEmpleado, Fecha = fecha.Date };
                    detail.SetAdded();
                    info.Details.Add(detail);
                }
                else
                {
                    // GetEmpleados throws when no filter is set. That ends the whole run before
                    // any row is added.
                    DataTable empleados = GetEmpleados(info);
                    foreach (DataRow row in empleados.Rows)
                    {
                        var detail = new EvaluacionKardesDetItem() { IdEmpleado = (int)row["IdEmpleado"], Fecha = fecha.Date };
                        detail.SetAdded();
                        info.Details.Add(detail);
                    }
                }

                    

                // Rows that were already in Details and are not in state ADDED are skipped here.
                // Update still saves them if they are MODIFIED.
                info.Details.ForEach((item) =>
                {
                    try
                    {
                        if (item.State == "ADDED")
                        {
                            PeriodoTrabajoService periodoService = new PeriodoTrabajoService(SessionID, Connection, Transaction);
                            KardexAsistenciaService kardexService = new KardexAsistenciaService(SessionID, Connection, Transaction);
                            ChecadaService checadaService = new ChecadaService(SessionID, Connection, Transaction);

                            PeriodoTrabajoInfo periodo = null;
                            ChecadaInfo checada = null;
                            KardexAsistenciaInfo kardex = null;

                            EmpleadoService empleadoService = new EmpleadoService(SessionID, Connection, Transaction);
                            SucursalService sucursalService = new SucursalService(SessionID, Connection, Transaction);
                            EmpleadoInfo empleado = empleadoService.GetDetailFromCache(item.IdEmpleado);
                            // idCalendario stays null when the employee's branch does not exist.
                            // It is then passed to IsFechaHabil as null.
                            bool sucursalExist = sucursalService.Exists(empleado.IdBranch);
                            int? idCalendario = null;

                            if (sucursalExist)
                            {
                                SucursalInfo sucursal = sucursalService.GetDetailFromCache(empleado.IdBranch);
                                idCalendario = sucursal.IdCalendario;
                            }

                            if (periodoService.IsFechaHabil(item.Fecha, idCalendario))
                            {
                                // The order matters: the period feeds the clock-in generation, and
                                // both feed the kardex. Each Regenerar flag of the evaluation is
                                // passed to its own generator.
                                periodo = periodoService.Generar(item.Fecha, item.IdEmpleado, empleado.IdTurno, 0, info.RegenerarPeriodo, false, "");
                                checada = checadaService.Generar(item.Fecha, item.IdEmpleado, periodo, info.RegenerarChecada);
                                kardex = kardexService.Generar(item.Fecha, item.IdEmpleado, periodo, checada, info.RegenerarKardex, false);
                            }
                            else
                            {
                                // On a non-working day no period or clock-in is built. The kardex
                                // is generated with nulls and with its final flag set to true.
                                kardex = kardexService.Generar(item.Fecha, item.IdEmpleado, null, null, info.RegenerarKardex, true);
                            }

                            kardexService.EvaluarAccion(kardex);

                            item.Estatus = kardex.Estatus;
                            item.IdIncidencia = kardex.IdIncidencia;
                            // checada is null on non-working days, so all four clock times become
                            // null and UpdateDetail stores them as DBNull.
                            item.Entrada = checada?.Entrada;
                            item.Salida = checada?.Salida;
                            item.ComidaInicio = checada?.ComidaInicio;
                            item.ComidaFin = checada?.ComidaFin;

                            // Marking the row MODIFIED happens only after every step has
                            // succeeded.
                            item.SetModified();
                        }
                    }
                    catch (Exception ex)
                    {
                        item.Error = true;
                        item.ErrorText = ex.ToString();
                    }
                   
                });

                // The copy that Update returns is discarded. The caller receives the in-memory
                // info, whose detail rows now carry the IDs set by UpdateDetail.
                this.Update(info);

                return info;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar las transacciones", ex);
            }
        }

        /// <summary>
        /// Lists the employees that match the evaluation's filters through
        /// fxEvaluacionKardexEmpleado. ProcesarTransacciones reads an int "IdEmpleado" column from
        /// each row of the result.
        /// </summary>
        public DataTable GetEmpleados(EvaluacionKardexInfo info)
        {
            try
            {
                // Rejects an evaluation whose five filters are all 0, so this function is never
                // called without a condition.
                if (info.IdEmpleado == 0 && info.IdChecador == 0 && info.IdDepartamento == 0 && info.IdTurno == 0 && info.IdHorario == 0)
                    throw new BusinessException("El proceso de transacciones no cuenta con condicionante");

                FunctionSQL function = new FunctionSQL("RH", "fxEvaluacionKardexEmpleado", Connection, Transaction);
                function.Parameters.Add("@IdEmpleado", DbType.Int32).Value = info.IdEmpleado;
                function.Parameters.Add("@IdChecador", DbType.Int32).Value = info.IdChecador;
                function.Parameters.Add("@IdDepartamento", DbType.Int32).Value = info.IdDepartamento;
                function.Parameters.Add("@IdTurno", DbType.Int32).Value = info.IdTurno;
                function.Parameters.Add("@IdHorario", DbType.Int32).Value = info.IdHorario;
                return function.GetTable();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar los empleados", ex);
            }
        }
    }
}

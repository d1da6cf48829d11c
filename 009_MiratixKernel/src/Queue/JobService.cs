using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Kernel.Queue
{
    /// <summary>
    /// Implementa los servicios que serán utilizados por los Facades: JobFacade.
    /// </summary>
    public class JobService : Service
    {
        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="JobService"/>.
        /// </summary>
        /// <param name="sessionID">Guid de la sesión.</param>
        /// <param name="connection">Conexión a utilizar.</param>
        /// <param name="transaction">Transacción con la que se trabajará.</param>
        public JobService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            :base(sessionID, connection, transaction)
        {
        }

        /// <summary>
        /// Encola un nuevo trabajo.
        /// </summary>
        /// <param name="jobSourceTag">Etiqueta del origen de trabajos</param>
        /// <param name="job">Información del trabajo por encolar.</param>
        public Job EnqueueJob(string jobSourceTag, Job job)
        {
            // Every failure, including the missing-source BusinessException, is wrapped in a plain
            // Exception, so callers cannot catch BusinessException here.
            try
            {
                JobSourceService jobSourceService = new JobSourceService(SessionID, Connection, Transaction);

                // Resolves the tag to its numeric ID; a value of zero or less means no source with
                // that tag exists.
                job.IdJobSource = jobSourceService.GetID(jobSourceTag);

                if (job.IdJobSource > 0)
                {
                    StoredProcedure spInsert = new StoredProcedure("dbo", "JobQueueINS", Connection, Transaction);

                    // The stored routine writes the new queue ID back into this in-out parameter.
                    spInsert.Parameters.Add("@IdJobQueue", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spInsert.Parameters.Add("@IdJobOrigen", DbType.Int32).Value = job.IdJobSource;
                    spInsert.Parameters.Add("@Referencia", DbType.String).Value = job.Reference;
                    
                    // Dates before 1900-01-01, including an unset DateTime.MinValue, are left out
                    // so the database default or null applies instead of an out-of-range value.
                    if (job.ReferenceDate >= new DateTime(1900, 1, 1))
                        spInsert.Parameters.Add("@FechaReferencia", DbType.DateTime).Value = job.ReferenceDate;

                    spInsert.Parameters.Add("@FechaProgramada", DbType.DateTimeOffset).Value = job.ScheduleDate;
                    spInsert.Parameters.Add("@Parametros", DbType.String).Value = job.Parameters;
                    // The creating user is always taken from the session, never from
                    // job.UserCreate.
                    spInsert.Parameters.Add("@UserCreate", DbType.Int32).Value = Session.User.Identity;

                    spInsert.Execute();

                    int idJobQueue = (int)spInsert.Parameters["@IdJobQueue"].Value;
                    // Reloads the inserted row, so the returned Job carries database-assigned
                    // values such as the creation date.
                    Job jobCreado = this.GetDetail(idJobQueue);

                    return jobCreado;
                }
                else
                    throw new BusinessException("No existe un origen de tareas con la etiqueta: " + jobSourceTag);

            }
            catch (Exception ex)
            {
               throw new Exception("Error al encolar el trabajo especificado.",ex);
            }
        }

        /// <summary>
        /// Verifica la existencia de un JOB.
        /// </summary>
        /// <param name="jobSourceTag">ID del Origen de la tarea..</param>
        /// <param name="reference">Referencia del  job.</param>
        public bool Exists(string jobSourceTag, string reference)
        {
            try
            {
                FunctionSQL fxExists = new FunctionSQL("dbo", "fxJobQueueExists", Connection, Transaction);

                fxExists.Parameters.Add("@SourceTag", DbType.String).Value = jobSourceTag;
                fxExists.Parameters.Add("@Reference", DbType.String).Value = reference;

                // The cast throws if the function returns null instead of a bit value.
                bool existe = (bool)fxExists.GetScalar();

                return existe;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al verificar la existencia de la tarea: " + jobSourceTag + "-" + reference, ex);
            }
        }

        /// <summary>
        /// Elimina un trabajo.
        /// </summary>
        /// <param name="jobID">ID del job a eliminar.</param> 
        public void Delete(int jobID)
        {
            try
            {
                StoredProcedure spDelete = new StoredProcedure("dbo", "JobQueueDELByID", Connection, Transaction);

                spDelete.Parameters.Add("@ID", DbType.Int32).Value = jobID;

                spDelete.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar la tarea con ID: " + jobID.ToString(), ex);
            }
        }

        /// <summary>
        /// Elimina un trabajo.
        /// </summary>
        /// <param name="jobSourceTag">Etiqueta del origen de la tarea.</param>
        /// <param name="reference">Referencia del job.</param>
        public void Delete(string jobSourceTag, string reference)
        {
            try
            {
                // If the pair matches no job, the scalar cast inside GetJobID fails before any
                // delete is attempted.
                int idJobQueue = this.GetJobID(jobSourceTag, reference);

                Delete(idJobQueue);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar la tarea: " + jobSourceTag + "-" + reference, ex);
            }
        }

        /// <summary>
        /// Obtiene el ID del job.
        /// </summary>
        /// <param name="jobSourceTag">ID del Origen de la tarea..</param>
        /// <param name="reference">Referencia del  job.</param>
        public int GetJobID(string jobSourceTag, string reference)
        {
            try
            {
                FunctionSQL fxJobQueueByRef = new FunctionSQL("dbo", "fxJobQueueByRef", Connection, Transaction);

                fxJobQueueByRef.Parameters.Add("@SourceTag", DbType.String).Value = jobSourceTag;
                fxJobQueueByRef.Parameters.Add("@Reference", DbType.String).Value = reference;

                // The direct int cast requires the function to return an integer; a null result
                // raises an exception that is wrapped below.
                int idJobQueue = (int)fxJobQueueByRef.GetScalar();

                return idJobQueue;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el ID de la tarea: " + jobSourceTag + "-" + reference, ex);
            }
        }

        /// <summary>
        /// Obtiene los datos detallados de un trabajo.
        /// </summary>
        /// <param name="jobSourceTag">Origen del trabajo encolado.</param>
        /// <param name="reference">Referencia del job.</param>
        /// <returns>Información detallada del trabajo.</returns>
        public Job GetDetail(string jobSourceTag, string reference)
        {
            try
            {
                int jobID = GetJobID(jobSourceTag, reference);

                return  GetDetail(jobID);      
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información de la tarea:" + jobSourceTag + "-" + reference, ex);
            }
        }

        /// <summary>
        /// Loads one queue entry and fills its source; throws BusinessException when the ID matches
        /// no row.
        /// </summary>
        public Job GetDetail(int jobID)
        {
            Job job = new Job();

            try
            {
                FunctionSQL fxJobQueueSel = new FunctionSQL("dbo", "fxJobQueueSEL", Connection, Transaction);

                fxJobQueueSel.Parameters.Add("@IdJobQueue", DbType.Int32).Value = jobID;

                DataTable result=fxJobQueueSel.GetTable();


                if(result.Rows.Count>0)
                {
                    DataRow row=result.Rows[0];

                    job.ID = (int)row["IdJobQueue"];
                    job.IdJobSource = (int)row["IdJobOrigen"];
                    // A fresh source object is filled by the source service below, using the
                    // unfiltered detail query.
                    job.Source = new JobSourceInfo();
                    job.Reference = (string)row["Referencia"];

                    // Nullable columns are copied only when present, so missing dates keep the
                    // default(DateTime) or default(DateTimeOffset) value.
                    if (row["FechaReferencia"] != DBNull.Value)
                        job.ReferenceDate = (DateTime)row["FechaReferencia"];

                    job.CreateDate = (DateTimeOffset)row["FechaCreacion"];
                    job.ScheduleDate = (DateTimeOffset)row["FechaProgramada"];
                    // Loaded jobs run under the server's system session, not the session of the
                    // caller or the creator.
                    job.Session = Server.SystemSession;
                    job.Parameters = row["Parametros"].ToString();

                    if (row["FechaInicio"] != DBNull.Value)
                        job.StartDate = (DateTimeOffset)row["FechaInicio"];

                    if (row["FechaCompletado"] != DBNull.Value)
                        job.CompletedDate = (DateTimeOffset)row["FechaCompletado"];

                    job.Completed=(bool)row["Completado"];
                    job.ErrorCount=(int)row["CantidadErrores"];
                    job.ErrorMessage=row["ErrorEjecucion"].ToString();
                    job.UserCreate =(int)row["UserCreate"];

                    JobSourceService jobSourceService = new JobSourceService(SessionID, Connection, Transaction);

                    jobSourceService.GetDetail(job.IdJobSource, job.Source, false);
                }
                else
                    throw new BusinessException("No se encontró un trabajo en la cola con el ID: " + jobID.ToString());
               
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información del trabajo",ex);
            }

            return job;
        }

        /// <summary>
        /// Carga los elementos pendientes de ejecutar para una fuente de trabajos.
        /// </summary>
        /// <param name="idJobSource">Índice del origen de trabajos.</param>
        public DataTable LoadJobQueue(int idJobSource)
        {
            DataTable items = null;

            try
            {
                FunctionSQL fxTasks = new FunctionSQL("dbo", "fxJobQueueList", Connection, Transaction);

                fxTasks.Parameters.Add("@IdJobOrigen", DbType.Int32).Value = idJobSource;
                // Passes the current time in UTC, so the function compares due times in UTC.
                fxTasks.Parameters.Add("@Hora", DbType.DateTimeOffset).Value = DateTimeOffset.Now.ToUniversalTime();

                items = fxTasks.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la cola de trabajos pendientes", ex);
            }

            return items;
        }

        /// <summary>
        /// Actualiza el estatus del job para marcarlo como completado.
        /// </summary>
        /// <param name="jobID">ID del job a marcar como completado.</param>
        /// <param name="startDate">Fecha de inicio de la tarea</param>
        public void CompleteJob(int jobID, DateTimeOffset startDate)
        {
            try
            {
                StoredProcedure spComplete = new StoredProcedure("dbo", "JobQueueComplete", Connection, Transaction);

                spComplete.Parameters.Add("@IdJobQueue", DbType.Int32).Value = jobID;
                // The start time is passed in by the caller and recorded with the completion.
                spComplete.Parameters.Add("@FechaInicio", DbType.DateTimeOffset).Value = startDate;

                spComplete.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al marcar el trabajo completado.", ex);
            }
        }

        /// <summary>
        /// Actualiza la información del error en un trabajo encolado.
        /// </summary>
        /// <param name="jobID">ID del job que se marcará con error.</param>
        /// <param name="errorMessage">Descripción del error.</param>
        /// <param name="startDate">Fecha de inicio de la tarea</param> 
        public void SetJobError(int jobID, String errorMessage,DateTimeOffset startDate)
        {
            try
            {
                StoredProcedure spError = new StoredProcedure("dbo", "JobQueueError", Connection, Transaction);

                spError.Parameters.Add("@IdJobQueue", DbType.Int32).Value = jobID;
                // The error routine also stores the start time, so failed attempts keep when they
                // started.
                spError.Parameters.Add("@FechaInicio", DbType.DateTimeOffset).Value = startDate;
                spError.Parameters.Add("@ErrorEjecucion", DbType.String).Value = errorMessage;

                spError.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar el error del trabajo encolado.",ex);
            }
        }

        /// <summary>
        /// Resetea el trabajo a su estado inicial.
        /// </summary>
        /// <param name="jobID">ID del job que se desea resetear.</param>
        public void Reset(int jobID)
        {
            try
            {
                StoredProcedure spReset = new StoredProcedure("dbo", "JobQueueReset", Connection, Transaction);

                // This parameter name has no "@" prefix, unlike the rest of this class; it relies
                // on how the data layer binds names.
                spReset.Parameters.Add("IdJobQueue", DbType.Int32).Value = jobID;

                spReset.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al reestablecer el trabajo con id: " + jobID.ToString(), ex);
            }
        }

        /// <summary>
        /// Obtiene el total de registros cumpliendo una serie de criterios.
        /// </summary>
        /// <param name="idBranch">ID de la sucursal. Este paramentro debe enviarse en 0.</param>
        /// <param name="conditions">Condiciones de la búsqueda.</param>
        /// <returns>Total de registros de la búsqueda.</returns>
        public int GetTotalRecorsJobs(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            // The local cache is off so that paging reflects the current queue state.
            manager.UseLocalCache = false;

            // Date bounds are turned into function parameters and only the remaining conditions
            // are passed to the search.
            SearchConditionCollection jobConditions = this.LoadConditions(conditions, parameters);

            // All three search methods share LoadConditions and the same function, so counts,
            // pages and rows stay consistent.
            return manager.GetTotalRecords("dbo.fxJobQueueLST", parameters, idBranch, jobConditions);
        }

        /// <summary>
        /// Obtiene el total de páginas de la búsqueda.
        /// </summary>
        /// <param name="idBranch">ID de la sucursal. Este paramentro debe enviarse en 0.</param>
        /// <param name="conditions">Condiciones de la búsqueda.</param>
        /// <returns>Total de páginas de la búsqueda.</returns>
        public int GetNumberOfPagesJobs(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;

            SearchConditionCollection itemConditions = this.LoadConditions(conditions, parameters);

            return manager.GetNumberOfPages("dbo.fxJobQueueLST", parameters, idBranch, itemConditions);
        }

        /// <summary>
        /// Obtiene una lista de registros que cumplen con los criterios de búsqueda.
        /// </summary>
        /// <param name="idBranch">ID de la sucursal. Este paramentro debe enviarse en 0.</param>
        /// <param name="conditions">Condiciones de la búsqueda.</param>
        /// <param name="sortOrder">Ordenamiento de la búsqueda.</param>
        /// <param name="page">Página que se obtendra.</param>
        /// <param name="pageSize">Tamaño de la página.</param>
        /// <returns>Una lista de registros que cumplen con los criterios de búsqueda.</returns>
        public DataTable SearchJobs(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {            
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();
            SearchManager manager = new SearchManager(SessionID, Connection, Transaction);
            manager.UseLocalCache = false;

            SearchConditionCollection itemConditions = LoadConditions(conditions, parameters);

            return manager.Search("dbo.fxJobQueueLST", parameters, idBranch, itemConditions, sortOrder, page, pageSize);
        }

        /// <summary>
        /// Carga las condiciones de la búsqueda
        /// </summary>
        private SearchConditionCollection LoadConditions(SearchConditionCollection conditions, SearchManager.SearchParameterCollection parameters)
        {
            SearchConditionCollection jobConditions = new SearchConditionCollection();
            // A null collection yields an empty condition set with no date parameters.
            if (conditions != null)
            {
                foreach (SearchCondition searchCondition in conditions)
                {
                    // A "fecha" condition with >= becomes @FechaIni and one with <= becomes
                    // @FechaFin; its Value must be a DateTime or the cast throws. Any other
                    // operator on "fecha" is passed through as a plain condition.
                    if (searchCondition.Field == "fecha" && searchCondition.Operator == ConditionOperator.MayorIgual)
                    {
                        parameters.Add("@FechaIni", DbType.DateTime).Value = (DateTime) searchCondition.Value;
                    }
                    else if (searchCondition.Field == "fecha" && searchCondition.Operator == ConditionOperator.MenorIgual)
                    {
                        parameters.Add("@FechaFin", DbType.DateTime).Value = (DateTime)searchCondition.Value;
                    }
                    else
                    {
                        jobConditions.Add(searchCondition);
                    }
                }
            }
            return jobConditions;
        }
    }
}

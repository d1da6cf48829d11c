/*
 * Serves two needs: paged queries over the job queue listing function dbo.fxJobQueueLST, and
 * queuing an uploaded collection file as a job. The three search methods share LoadConditions,
 * which turns the date-range conditions into SQL parameters and passes the rest to SearchManager.
 * UpdateCobranza does not process the file itself: it embeds the file content in the transpiler
 * parameters, serializes the whole TranspilerInfo to JSON and queues it under
 * TRANSLATOR_TRANSPILER. The session, connection and transaction given to a constructor are reused
 * by every SearchManager and JobService created here.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using Miratix.Kernel;
using Miratix.Business.Credito;
using Miratix.Business.Translator;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace FensaLin.Custom.Credito
{
    public class CobranzaService : Service
    {
        /// <summary>
        /// The two shorter constructors chain here, passing null for the transaction or for both
        /// connection and transaction.
        /// </summary>
        public CobranzaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        {
        }

        public CobranzaService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public CobranzaService(Guid sessionID)
            : this(sessionID, null, null)
        {
        }

        /// <summary>
        /// Obtiene el total de registros
        /// </summary>
        /// <param name="conditions">Condiciones de filtrado de datos</param>
        /// <returns>Total de registros a regresar</returns>
        public int GetTotalRecorsJobs(int idBranch, SearchConditionCollection conditions)
        {
            // A fresh parameter collection per call keeps @FechaIni and @FechaFin from an earlier
            // query out of this one. The same pattern repeats in the other two search methods.
            SearchManager.SearchParameterCollection sqlParameters = new SearchManager.SearchParameterCollection();
            SearchManager search = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            // The local cache is off, so totals reflect jobs queued since the previous call.
            search.UseLocalCache = false;
            SearchConditionCollection ConditionssTemp = LoadConditions(conditions, sqlParameters);

            // Callers should pass the same conditions here, to GetNumberOfPagesJobs and to
            // SearchJobs, so that totals, page counts and rows describe the same result set.
            return search.GetTotalRecords("dbo.fxJobQueueLST", sqlParameters, idBranch, ConditionssTemp);
        }

        /// <summary>
        /// Obtiene el número de páginas
        /// </summary>
        /// <param name="conditions">Condiciones de filtrado de datos</param>
        /// <returns>Número de páginas a regresar</returns>
        public int GetNumberOfPagesJobs(int idBranch, SearchConditionCollection conditions)
        {
            SearchManager.SearchParameterCollection sqlParameters = new SearchManager.SearchParameterCollection();
            SearchManager search = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            search.UseLocalCache = false;
            SearchConditionCollection ConditionssTemp = LoadConditions(conditions, sqlParameters);

            return search.GetNumberOfPages("dbo.fxJobQueueLST", sqlParameters, idBranch, ConditionssTemp);
        }

        /// <summary>
        /// Consulta todos los trabajos
        /// </summary>
        /// <param name="conditions">Condiciones de filtrado de datos</param>
        /// <param name="sortOrder">Ordenamiento de resultados</param>
        /// <param name="page">Página actual</param>
        /// <param name="pageSize">Tamaño de la página</param>
        /// <returns>Colección con los registros</returns>
        public DataTable SearchJobs(int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            SearchManager.SearchParameterCollection sqlParameters = new SearchManager.SearchParameterCollection();
            SearchManager search = new SearchManager(this.SessionID, this.Connection, this.Transaction);
            search.UseLocalCache = false;
            SearchConditionCollection ConditionssTemp = LoadConditions(conditions, sqlParameters);

            // page and pageSize are passed through unchanged, and idBranch scopes the search.
            return search.Search("dbo.fxJobQueueLST", sqlParameters, idBranch, ConditionssTemp, sortOrder, page, pageSize);
        }

        /// <summary>
        /// Agrega las condiciones a la función
        /// </summary>
        /// <param name="conditions">Colección de condiciones</param>
        private SearchConditionCollection LoadConditions(SearchConditionCollection conditions, SearchManager.SearchParameterCollection parameters)
        {
            // Builds a new collection, so the caller's conditions are left untouched.
            SearchConditionCollection ConditionssTemp = new SearchConditionCollection();

            if (conditions != null)
            {
                foreach (SearchCondition cond in conditions)
                {
                    // Only "fecha" with MayorIgual or Menor becomes a parameter, giving the range
                    // start <= fecha < end; any other operator on fecha stays as an ordinary
                    // condition. The value must be a DateTime, or the cast throws and the
                    // exception reaches the caller.
                    if (cond.Field == "fecha" && cond.Operator == ConditionOperator.MayorIgual)
                        parameters.Add("@FechaIni", DbType.DateTime).Value = (DateTime)cond.Value;
                    else if (cond.Field == "fecha" && cond.Operator == ConditionOperator.Menor)
                        parameters.Add("@FechaFin", DbType.DateTime).Value = (DateTime)cond.Value;
                    else
                        ConditionssTemp.Add(cond);
                }
            }

            return ConditionssTemp;
        }

        /// <summary>
        /// Procesa la información obtenida del módulo
        /// </summary>
        /// <param name="info">Información con los datos del ordno automatico</param>
        public void UpdateCobranza(CobranzaFormatoInfo info)
        {
            try
            {
                // When no FileContent parameter exists, the file is not embedded and the job
                // carries only the other parameters.
                ParameterInfo fileParameter = info.Transpiler.DatasetInput.Parameters.Find(r => r.Field == "FileContent");

                if (fileParameter != null)
                {
                    // Base64 lets the binary file travel inside the JSON string serialized below.
                    fileParameter.Value = Convert.ToBase64String(info.File.Content);
                }

                JobService jobService = new JobService(this.SessionID, this.Connection, this.Transaction);

                // Serialized after the content is set, so the queued job holds the file itself.
                string jsonParameters = JsonConvert.SerializeObject(info.Transpiler);

                ///Creación de la tarea
                Job job = new Job();
                job.ReferenceDate = DateTime.Now;
                job.Parameters = jsonParameters;
                // The timestamp in yy-MM-dd HHmm form is followed directly by the original file
                // name, with no separator.
                job.Reference = DateTime.Now.ToString("yy-MM-dd HHmm") + info.File.OriginalFileName;
                job.ScheduleDate = DateTimeOffset.Now;

                jobService.EnqueueJob("TRANSLATOR_TRANSPILER", job);
            }
            catch (BusinessException exception)
            {
                throw exception;
            }
            catch (Exception exception)
            {
                // Any other failure, including a null Transpiler or File, surfaces as a
                // BusinessException with the original as inner exception.
                throw new BusinessException("Error al registrar la tarea del archivo", exception);
            }
        }
    }
}

/*
 * Runs a named method of any object on a background task and records the task's state through
 * AsyncTasksINS. QueueTask saves the task first to obtain its id, then starts a worker that
 * invokes the method by reflection. The worker stores the JSON result or the error and raises
 * OnTaskFinalized. Cancelling the token raises OnTaskCanceled instead. QueueTask does not save the
 * final state itself; subscribers to the two events receive the AsyncTaskInfo as sender. GetDetail
 * and IsAsyncTaskEjecutando read the stored state back.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Data;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Miratix.Kernel.Queue.Services
{
    public class AsyncTaskService : Miratix.Kernel.Service
    {
        /// <summary>
        /// Raised from the worker thread after the invoked method returns or throws.
        /// </summary>
        public event EventHandler OnTaskFinalized;
        public event EventHandler OnTaskCanceled;

        public AsyncTaskService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction)
        {
            
        }

        public AsyncTaskInfo QueueTask(object element, string nameMethod, object[] parameters)
        {
            try
            {
                AsyncTaskInfo asyncTask = new AsyncTaskInfo();
                // Start time and Ejecutando are set before the first save, so the stored row shows
                // the task as running from the moment it is queued.
                asyncTask.HoraInicio = DateTimeOffset.Now;
                asyncTask.Ejecutando = true;
                asyncTask.TokenSource = new CancellationTokenSource();
                asyncTask.TokenSource.Token.Register(() =>
                {
                    asyncTask.HoraFin = DateTimeOffset.Now;
                    asyncTask.Cancelado = true;
                    asyncTask.Ejecutando = false;
                    // The handler runs only if the token is cancelled; AsyncTaskFacade subscribes
                    // to the event to store the cancelled state.
                    OnTaskCanceled.Invoke(asyncTask, new EventArgs());
                });
                // Saving before the worker starts means IdAsyncTask is already filled when either
                // event fires.
                asyncTask = Update(asyncTask);
                // The token only keeps the delegate from starting if it is cancelled first, and
                // then OnTaskFinalized never fires. Once the delegate is running, cancellation
                // runs the callback above but does not stop the invoked method.
                Task foreverListener = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        try
                        {
                            // GetMethod looks for a public method by name. If there is none, or
                            // the name is ambiguous, the call fails here and the catch below
                            // records the error.
                            MethodInfo method = element.GetType().GetMethod(nameMethod);
                            object result = method.Invoke(element, parameters);
                            // Catalog, table, DocumentInfo, List, Dictionary and DocumentDetail
                            // results are serialized with default settings, keeping property names
                            // as declared.
                            if (result is CatalogInfo || result is DataTable)
                            {
                                asyncTask.Result = JsonConvert.SerializeObject(result);
                            }
                            else if (result != null && ((result.GetType().IsGenericType
                                && result.GetType().GetGenericTypeDefinition() == typeof(DocumentInfo<>))
                                    || (result.GetType().IsGenericType && result.GetType().GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
                                    || (result.GetType().IsGenericType && result.GetType().GetGenericTypeDefinition() == typeof(System.Collections.Generic.Dictionary<,>))
                                        || result is DocumentDetail))
                            {
                                asyncTask.Result = JsonConvert.SerializeObject(result);
                            }
                            else if (result != null)
                            {

                                DefaultContractResolver contractResolver = new DefaultContractResolver()
                                {
                                    NamingStrategy = new CamelCaseNamingStrategy()
                                };
                                JsonSerializerSettings settings = new JsonSerializerSettings()
                                {
                                    NullValueHandling = NullValueHandling.Ignore,
                                    ContractResolver = contractResolver,
                                    Formatting=Formatting.Indented
                                };
                                // Any other non-null result gets camelCase names, drops null
                                // values and is indented, so a property HoraFin is written as
                                // "horaFin".
                                asyncTask.Result = JsonConvert.SerializeObject(result, settings);
                                
                            }
                            else
                            {
                                asyncTask.Result = result?.ToString();
                            }
                            // Reached only when both invoking and serializing succeed, so Completo
                            // and Error are never both set by this worker.
                            asyncTask.Completo = true;
                        }
                        catch (Exception ex)
                        {
                            asyncTask.Error = true;
                            // Errors thrown inside the invoked method arrive wrapped in a
                            // TargetInvocationException, so the stored text starts with that
                            // wrapper.
                            asyncTask.ErrorEjecucion = ex.ToString();
                        }
                    }
                    finally
                    {
                        asyncTask.Ejecutando = false;
                        asyncTask.HoraFin = DateTimeOffset.Now;
                        // Runs after success or error alike, so a task cancelled while running can
                        // raise both OnTaskCanceled and OnTaskFinalized.
                        OnTaskFinalized.Invoke(asyncTask, new EventArgs());
                    }
                }, asyncTask.TokenSource.Token);

                // Returns at once while the worker keeps changing this same instance.
                return asyncTask;
              
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error to start new async task", ex);
            }
        }

        public AsyncTaskInfo Update(AsyncTaskInfo asyncTask)
        {
            try
            {
                StoredProcedure SPAsyncTask = new StoredProcedure("dbo", "AsyncTasksINS", Connection, Transaction);
                // InputOutput sends the current IdAsyncTask and copies back whatever id the
                // procedure returns, so the first save fills in the id.
                SPAsyncTask.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = asyncTask.IdAsyncTask;
                SPAsyncTask.Parameters.Add("@FechaSys", DbType.DateTime).Value = asyncTask.FechaSys;
                SPAsyncTask.Parameters.Add("@HoraInicio", DbType.DateTimeOffset).Value = asyncTask.HoraInicio;
                SPAsyncTask.Parameters.Add("@HoraFin", DbType.DateTimeOffset).Value = asyncTask.HoraFin;
                SPAsyncTask.Parameters.Add("@TimeWait", DbType.Int32).Value = asyncTask.TimeWait;
                SPAsyncTask.Parameters.Add("@Referencia", DbType.String).Value = asyncTask.Referencia;
                SPAsyncTask.Parameters.Add("@Cancelado", DbType.Boolean).Value = asyncTask.Cancelado;
                SPAsyncTask.Parameters.Add("@Completo", DbType.Boolean).Value = asyncTask.Completo;
                SPAsyncTask.Parameters.Add("@Ejecutando", DbType.Boolean).Value = asyncTask.Ejecutando;
                SPAsyncTask.Parameters.Add("@Error", DbType.Boolean).Value = asyncTask.Error;
                SPAsyncTask.Parameters.Add("@ErrorEjecucion", DbType.String).Value = asyncTask.ErrorEjecucion;
                SPAsyncTask.Parameters.Add("@Result", DbType.String).Value = asyncTask.Result;

                SPAsyncTask.Execute();
                asyncTask.IdAsyncTask = (int)SPAsyncTask.Parameters["@ID"].Value;
                return asyncTask;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error saving async task", ex);
            }
        }
    
        public bool IsAsyncTaskEjecutando(int idAsyncTask)
        {
            try
            {
                FunctionSQL SQL = new FunctionSQL("dbo", "fxAsyncTasksEjecutando", Connection, Transaction);
                SQL.Parameters.Add("@IdAsyncTask", DbType.Int32).Value = idAsyncTask;
                // The scalar is cast straight to bool, so a null result fails and is wrapped in
                // the BusinessException below.
                return (bool)SQL.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error to query async task", ex);
            }
        }

        public AsyncTaskInfo GetDetail(int idAsyncTask)
        {
            try
            {
                FunctionSQL SQL = new FunctionSQL("dbo", "fxAsyncTasksSEL", Connection, Transaction);
                SQL.Parameters.Add("@IdAsyncTask", DbType.Int32).Value = idAsyncTask;
                DataTable table = SQL.GetTable();

                if (table.Rows.Count > 0)
                {
                    DataRow row = table.Rows[0];
                    AsyncTaskInfo info = new AsyncTaskInfo();
                    // Columns are looked up by property name through nameof, so renaming a
                    // property changes the column this code reads.
                    info.IdAsyncTask = (int)row[nameof(info.IdAsyncTask)];
                    info.FechaSys = (DateTime)row[nameof(info.FechaSys)];
                    info.HoraInicio = (DateTimeOffset)row[nameof(info.HoraInicio)];
                    info.HoraFin = (DateTimeOffset)row[nameof(info.HoraFin)];
                    info.TimeWait = (int)row[nameof(info.TimeWait)];
                    // ToString on a DBNull value gives an empty string, so null text columns come
                    // back as "".
                    info.Referencia = row[nameof(info.Referencia)].ToString();
                    info.Cancelado = (bool)row[nameof(info.Cancelado)];
                    info.Completo = (bool)row[nameof(info.Completo)];
                    info.Ejecutando = (bool)row[nameof(info.Ejecutando)];
                    info.Error = (bool)row[nameof(info.Error)];
                    info.ErrorEjecucion = row[nameof(info.ErrorEjecucion)].ToString();
                    info.Result = row[nameof(info.Result)].ToString();
                    return info;
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el detalle", ex);
            }
            // Reached only when the function returns no rows.
            return null;
        }
    }
}

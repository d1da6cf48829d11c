using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue.Services;
using Miratix.Data;

namespace Miratix.Kernel.Queue
{
    /// <summary>
    /// Fachada que permite operar con tareas asíncronas desde la capa de presentación.
    /// </summary>
    public class AsyncTaskFacade : Facade
    {
        /// <summary>
        /// Ingresa una AsyncTask a la cola de ejecución.
        /// </summary>
        public AsyncTaskInfo QueueTask(Guid sessionID, object element, string nameMethod, object[] parameters)
        {
            // ValidateSession runs outside the try block, so whatever it raises skips
            // HandlException, and no connection has been opened yet.
            ValidateSession(sessionID);
            AsyncTaskInfo result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                var asyncTaskService = new AsyncTaskService(sessionID, Connection, Transaction);
                // The handlers are attached before the task is queued, so finish and cancel
                // notifications from this service write the task state back through this facade.
                asyncTaskService.OnTaskFinalized += OnTaskFinalized;
                asyncTaskService.OnTaskCanceled += OnTaskCanceled;
                result = asyncTaskService.QueueTask(element, nameMethod, parameters);
            }
            catch (Exception e)
            {
                // If HandlException returns instead of throwing, the caller receives null.
                HandlException(e);
            }
            finally
            {
                // The connection is closed whether queuing succeeded or failed.
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Actualiza el detalle del AsyncTask cuando éste se ha finalizado
        /// </summary>
        private void OnTaskFinalized(object info, EventArgs args)
        {
            // Stores the final state of a finished task, using a connection of its own that is
            // stored in the shared Connection field.
            try
            {
                // Senders that are not an AsyncTaskInfo are ignored, but the finally block still
                // passes the current Connection to CloseConnection.
                if (info is AsyncTaskInfo)
                {
                    Connection = DataServices.OpenConnection();

                    //Al ser una operación desde el servidor no requiere sesión, por eso se manda un guid empty.
                    var asyncTaskService = new AsyncTaskService(Guid.Empty, Connection, Transaction);
                    asyncTaskService.Update((AsyncTaskInfo)info);
                }
            }
            catch(Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Actualiza la información de la tarea asíncrona cuando ésta es cancelada
        /// </summary>
        private void OnTaskCanceled(object info, EventArgs args)
        {
            // Same as OnTaskFinalized, for a canceled task. Both paths call Update with the task
            // info as received.
            try
            {
                if (info is AsyncTaskInfo)
                {
                    Connection = DataServices.OpenConnection();

                    //Al ser una operación desde el servidor no requiere sesión, por eso se manda un guid empty.
                    var asyncTaskService = new AsyncTaskService(Guid.Empty, Connection, Transaction);
                    asyncTaskService.Update((AsyncTaskInfo)info);
                }
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }


        /// <summary>
        /// Verifica si una tarea está ejecutando en este momento.
        /// </summary>
        public bool IsAsyncTaskEjecutando(Guid sessionID, int idAsyncTask)
        {
            // The caller's session is checked here, but the service below gets Guid.Empty, as in
            // the server-side handlers.
            ValidateSession(sessionID);
            // Stays false if the lookup fails and HandlException returns.
            var result = false;

            try
            {
                Connection = DataServices.OpenConnection();
                var asyncTaskService = new AsyncTaskService(Guid.Empty, Connection, Transaction);
                result = asyncTaskService.IsAsyncTaskEjecutando(idAsyncTask);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Retorna el detalle completo de un AsyncTask
        /// </summary>
        public AsyncTaskInfo GetDetail(Guid sessionID, int idAsyncTask)
        {
            ValidateSession(sessionID);
            AsyncTaskInfo result = null;

            try
            {
                Connection = DataServices.OpenConnection();
                var asyncTaskService = new AsyncTaskService(sessionID, Connection, Transaction);
                result = asyncTaskService.GetDetail(idAsyncTask);
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Retorna el resultado de un AsyncTask
        /// </summary>
        public string GetResult(Guid sessionID, int idAsyncTask)
        {
            ValidateSession(sessionID);
            // Starts empty, so a failed lookup returns "" rather than null.
            var result = string.Empty;

            try
            {
                Connection = DataServices.OpenConnection();
                var asyncTaskService = new AsyncTaskService(sessionID, Connection, Transaction);

                // Result is read straight from the detail. A null detail raises an exception that
                // goes to HandlException, and "" is returned.
                var detail = asyncTaskService.GetDetail(idAsyncTask);
                result = detail.Result;
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

    }
}

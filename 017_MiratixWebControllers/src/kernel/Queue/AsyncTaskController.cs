/*
 * Lets clients check whether an async task is running, read its details and fetch its result. The
 * first two actions use the session of the current request. The with-user variants instead log in
 * with the supplied credentials through UsuarioFacade, then pass the SessionID of the returned
 * session to AsyncTaskFacade, so they need no existing session. Every call creates fresh facades,
 * so nothing is shared between requests.
 */
using System;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Queue
{
    [Route("api/kernel/queue/async")]
    public class AsyncTaskController : BaseController
    {
        /// <summary>
        /// Uses the session already attached to the request. A failure reports false, the same
        /// value as a task that is not running.
        /// </summary>
        [Route("is-ejecutando")]
        [HttpGet]
        public bool IsEjecutando(int idAsyncTask)
        {
            try
            {
                var fac = new AsyncTaskFacade();
                return fac.IsAsyncTaskEjecutando(SessionID, idAsyncTask);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        [Route("get-detail")]
        [HttpGet]
        public AsyncTaskInfo GetDetail(int idAsyncTask)
        {
            try
            {
                var fac = new AsyncTaskFacade();
                return fac.GetDetail(SessionID, idAsyncTask);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Overload of IsEjecutando selected by its own route. It logs in first; if LogIn throws,
        /// the task is never queried and false is returned.
        /// </summary>
        [Route("is-ejecutando-with-user")]
        [HttpGet]
        public bool IsEjecutando(string user, string passwd, string workStation, int timeZone, int idAsyncTask)
        {
            try
            {
                var fac = new UsuarioFacade();
                // The login has to come before the task call because the SessionID of its result
                // is what the task query receives.
                var sesion = fac.LogIn(user, passwd, workStation, timeZone);
                var fac2 = new AsyncTaskFacade();
                return fac2.IsAsyncTaskEjecutando(sesion.SessionID, idAsyncTask);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }

        }

        /// <summary>
        /// Same login-then-query sequence as above, returning the task detail, or null when either
        /// the login or the lookup throws.
        /// </summary>
        [Route("get-detail-with-user")]
        [HttpGet]
        public AsyncTaskInfo GetDetail(string user, string passwd, string workStation, int timeZone, int idAsyncTask)
        {
            try
            {
                var fac = new UsuarioFacade();
                var sesion = fac.LogIn(user, passwd, workStation, timeZone);
                var fac2 = new AsyncTaskFacade();
                return fac2.GetDetail(sesion.SessionID, idAsyncTask);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Offered only in the with-user form. It returns the task result as a string, or null on
        /// failure.
        /// </summary>
        [Route("get-result-with-user")]
        [HttpGet]
        public string GetResult(string user, string passwd, string workStation, int timeZone, int idAsyncTask)
        {
            try
            {
                var fac = new UsuarioFacade();
                var sesion = fac.LogIn(user, passwd, workStation, timeZone);
                var fac2 = new AsyncTaskFacade();
                return fac2.GetResult(sesion.SessionID, idAsyncTask);

            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}

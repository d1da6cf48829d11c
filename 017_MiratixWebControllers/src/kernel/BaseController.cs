/*
 * Gives every controller a SessionID and one way to report errors. Any caught exception is
 * rethrown as a BusinessException whose message joins the messages of all BusinessExceptions in
 * its inner chain.
 */
using Miratix.Kernel.Business;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Text;

namespace Miratix.Web.Controllers.Kernel
{
    [Session]
    public abstract class BaseController : Controller
    {
        public Guid SessionID { get; protected internal set; }

        /// <summary>
        /// Walks from the outer exception inward, so BusinessException "A" wrapping an IOException
        /// that wraps BusinessException "B" gives "A =&gt; B =&gt; ".
        /// </summary>
        private void ExtractMessage(Exception ex, StringBuilder sb)
        {
            if (ex is BusinessException)
            {
                sb.Append(ex.Message);
                sb.Append(" => ");
            }
            if (ex.InnerException != null)
                ExtractMessage(ex.InnerException, sb);
        }
        public void HandleException(Exception ex)
        {
            HandleException(string.Empty, ex);
        }
        public void HandleException(string message, Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            if (message != string.Empty)
                sb.Append(message + " => ");
            ExtractMessage(ex, sb);
            string errMsg = sb.ToString();
            // A generic message is used only when no prefix and no BusinessException text were
            // found.
            if (errMsg.Trim() == string.Empty)
                errMsg = "Error no controlado en la aplicación.";
            throw new BusinessException(errMsg, ex);
        }
    }
}

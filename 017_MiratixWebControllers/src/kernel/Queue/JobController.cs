/*
 * Resets a queued job and reads a job's details. Each action uses a new JobFacade and the request
 * session.
 */
using System;
using Miratix.Kernel.Queue;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Queue
{
    [Route("api/kernel/queue/job")]
    public class JobController : BaseController
    {        

        [Route("reset")]
        [HttpPut]
        public bool Reset(int jobID)
        {
            try
            {
                var fac = new JobFacade();
                fac.Reset(SessionID, jobID);
                // Reset has no result of its own, so true only means the facade call returned
                // without throwing.
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        [Route("get-detail-id")]
        [HttpGet]
        public Job GetDetail(int itemID)
        {
            try
            {
                var fac = new JobFacade();
                return fac.GetDetail(SessionID, itemID);                
            }
            catch (Exception ex)
            {
                // Detail failures carry a fixed Spanish message, and the action then returns null.
                HandleException("Error al cargar información.", ex);
                return null;
            }
        }
    }
}

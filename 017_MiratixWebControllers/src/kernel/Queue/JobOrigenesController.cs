/*
 * Serves the job sources catalog and lists the queued jobs of one source within a date range. The
 * source can be named either by its tag or by its id.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Queue;
using Miratix.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.Queue
{
    [Route("api/kernel/queue/job-sources")]
    public class JobOrigenesController : CatalogController<JobSourceFacade, JobSourceService, JobSourceInfo>
    {
        public JobOrigenesController() : base(new JobSourceFacade()) { }
        

        /// <summary>
        /// The two LoadJobQueue overloads sit on separate routes, job-list-tag and job-list-id, so
        /// the route chooses between them. Both bind the range bounds as DateTimeOffset query
        /// values and return null if the facade throws.
        /// </summary>
        [HttpGet]
        [Route("job-list-tag")]
        public List<JobItem> LoadJobQueue(string sourceTag, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            try
            {
                var items = this.Facade.LoadJobQueue(this.SessionID, sourceTag, fechaInicial, fechaFinal);
                return items;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        [HttpGet]
        [Route("job-list-id")]
        public List<JobItem> LoadJobQueue(int idJobOrigen, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            try
            {
                var items = this.Facade.LoadJobQueue(this.SessionID, idJobOrigen, fechaInicial, fechaFinal);
                return items;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}

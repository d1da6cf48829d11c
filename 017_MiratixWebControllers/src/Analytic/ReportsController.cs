/*
 * Extends the report catalog with access lists and report tables, reusing the Facade instance
 * given at construction rather than creating one per call. The table actions parse the values JSON
 * string into a string dictionary and load the table either at once, as TableInfo, or as a queued
 * AsyncTaskInfo. Any exception goes to HandleException, and the action returns null.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Queue;
using Miratix.Business.Analytic;
using Miratix.Kernel.Security;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Miratix.Web.Report;
using Miratix.Kernel;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/analytic/reports")]
    public class ReportsController : Kernel.CatalogController<ReportFacade, ReportService, ReportInfo>
    {
        public ReportsController()
            :base(new ReportFacade())
        { 
        }
        [HttpGet, Route("get-reports-user")]
        public List<ReportInfo> GetReportsAcceso(int idUsuario)
        {
            try
            {
                // Loads the reports the facade links to idUsuario, scoped by the current
                // SessionID.
                return Facade.GetReportsAcceso(SessionID, idUsuario);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet, Route("load-report-table")]
        public TableInfo LoadTable(int idReporTable, string values)
        {
            try
            {
                // A malformed or null values string throws here, before the facade is reached, and
                // the action returns null.
                Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(values);
                return Facade.LoadTable(SessionID, idReporTable, parameters);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet("load-async-report-table")]
        public AsyncTaskInfo LoadAsyncDatasource( int idReporTable, string values)
        {
            try
            {
                Dictionary<string, string> parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(values);
                return Facade.LoadAsyncTable(SessionID, idReporTable, parameters);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
    }
}

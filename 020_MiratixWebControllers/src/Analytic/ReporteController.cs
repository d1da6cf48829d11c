/*
 * Serves geomarketing report endpoints, each building a fresh facade, passing the session id from
 * the base controller and sending failures to HandleException. The table-info endpoint chains two
 * facades: it loads the async task record first, then hands that record and the table id to
 * ReporteFacade and returns what comes back.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;
using FensaLin.Custom.Geomarketing;
using Miratix.Kernel.Queue;

namespace Miratix.Web.Controllers.Analytic
{
    [Route("api/custom/zalteza/geomarketing/reporte")]
    public class ReporteController : BaseController
    {
        [Route("generate-tableinfo")]
        [HttpGet]
        public AsyncTaskInfo generatetableinfo(int idAsyncTask, int idReporTable)
        {
            AsyncTaskInfo asynctask = null;
            try
            {
                AsyncTaskFacade facadeasync = new AsyncTaskFacade();
                // The task detail is loaded first because CustomizedCellsTableInfo takes the task
                // object, not its id. If either call throws and HandleException returns, the
                // caller gets null.
                asynctask = facadeasync.GetDetail(SessionID, idAsyncTask);

                ReporteFacade facade = new ReporteFacade();
                asynctask = facade.CustomizedCellsTableInfo(SessionID, asynctask, idReporTable);
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
            return asynctask;
        }

        [Route("get-dias-habiles")]
        [HttpGet]
        public string getdiashabiles()
        {
            string data = null;
            try
            {
                ReporteFacade facade = new ReporteFacade();
                data = facade.getDiasHabiles(SessionID);
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return null;
            }
            return data;
        }

        [Route("save-reporte-estadisticas")]
        [HttpPost]
        public bool saveReporteEstadisticas(int IdRuta, string Fecha)
        {
            bool data = false;
            try
            {
                ReporteFacade facade = new ReporteFacade();
                // Fecha is forwarded as the raw string without parsing. True is returned only once
                // the save call completes without throwing.
                facade.saveReporteEstadisticas(SessionID, IdRuta, Fecha);
                data = true;
            }
            catch (Exception exception)
            {
                HandleException(exception);
                return false;
            }
            return data;
        }
    }
}

/*
 * Serves report data: the reports a user may access, and report tables filled from an external
 * data source. LoadTable reads the table definition and its data source details over the catalog
 * connection, then closes that connection. It registers the external source with DataServices
 * under its Code and runs the table's query on a connection to that source. ReportService then
 * shapes the rows into a TableInfo. LoadAsyncTable queues LoadTable by name so the work runs
 * later.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;

namespace Miratix.Business.Analytic
{
    public class ReportFacade : CatalogFacade<ReportInfo, ReportService>
    {
        public ReportFacade() : base(new ReportService()) { }

        public List<ReportInfo> GetReportsAcceso(Guid sessioID, int idUser)
        {
            this.ValidateSession(sessioID);
            List<ReportInfo> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                ReportService service = new ReportService(sessioID, this.Connection, Transaction);
                result = service.GetReportsAcceso(idUser);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public TableInfo LoadTable(Guid sessionID, int idReportTable, Dictionary<string, string> values)
        {
            this.ValidateSession(sessionID);
            TableInfo result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();
                ReportService service = new ReportService(sessionID, this.Connection, Transaction);
                // The table definition supplies both the data source id and the query to run.
                ReportTableItem table = service.LoadTable(idReportTable);

                DatasourceService datasourceService = new DatasourceService(sessionID, this.Connection, Transaction);
                DatasourceInfo datasourceInfo = datasourceService.GetDetailFromCache(table.IdDatasource);

                DatasourceTypeService datasourceTypeService = new DatasourceTypeService(sessionID, this.Connection, Transaction);
                DatasourceTypeInfo datasourceType = datasourceTypeService.GetDetailFromCache(datasourceInfo.IdDatasourceType);

                // The catalog connection is closed before the external one is opened, so only one
                // connection is held while the query runs.
                DataServices.CloseConnection(this.Connection);

                // The source is registered under its Code with its connection string and its
                // type's Code. OpenConnection then uses that Code to reach it.
                DataServices.AddDataSource(datasourceInfo.Code, datasourceInfo.CadenaConexion, datasourceType.Code);

                IDbConnection conn = null;

                try
                {
                    conn = DataServices.OpenConnection(datasourceInfo.Code);
                    QueryService serviceQuery = new QueryService(sessionID, conn);
                    DataTable dataTable = serviceQuery.LoadDatasource(table.Query, values);

                    result = service.LoadTableInfo(table, dataTable);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // conn stays null if OpenConnection throws, so the close is skipped in that
                    // case.
                    if (conn != null) DataServices.CloseConnection(conn);
                }

            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public AsyncTaskInfo LoadAsyncTable(Guid sessionID, int idReportTable, Dictionary<string, string> values)
        {
            this.ValidateSession(sessionID);
            AsyncTaskInfo result = null;

            try
            {
                AsyncTaskFacade facade = new AsyncTaskFacade();
                // The task is queued by method name with this facade as its target, so the
                // arguments must follow LoadTable's signature and order.
                result = facade.QueueTask(sessionID, this, "LoadTable", new Object[] { sessionID, idReportTable, values });
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }

            return result;
        }
    }
}

/*
 * Report helpers that run on the caller's connection and transaction. CustomizedCellsTableInfo
 * deserializes a table stored as JSON in an async task result, colors cells blue or red by the
 * sign of a number for four report table ids, and serializes the table back. getDiasHabiles
 * returns a procedure's result table as JSON. saveReporteEstadisticas parses a yyyyMMdd date and
 * runs an update procedure for one route.
 */
using System;
using System.Data;
using System.Globalization;

using Newtonsoft.Json.Linq;

using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.BPM;
using Miratix.Kernel.Queue.Services;
using Miratix.Kernel.Security;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;
using Miratix.Business.Analytic;
using Newtonsoft.Json;

namespace FensaLin.Custom.Geomarketing
{
    public class ReporteService : Service
    {
        public ReporteService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(sessionID, connection, transaction)
        { }

        public AsyncTaskInfo CustomizedCellsTableInfo(AsyncTaskInfo table, int IdReportTabla)
        {
            try
            {
                AsyncTaskService service = new AsyncTaskService(SessionID, Connection, Transaction);
                Miratix.Business.Analytic.ReportService rservice = new Miratix.Business.Analytic.ReportService(SessionID, Connection, Transaction);

                // table.Result must hold JSON for a TableInfo. A null or malformed result makes
                // Json.NET throw, and the exception reaches the caller wrapped in a
                // BusinessException.
                TableInfo mytable = JsonConvert.DeserializeObject<TableInfo>(table.Result);



                // Ids 2 and 6 color cells 3 and 4 by the value in cell 3, id 4 colors only cell 3,
                // and id 5 colors cells 4 and 5 by the value in cell 4. Any other id leaves the
                // colors as they are. Cell indexes are zero-based, so cell 3 is the fourth column.
                if(IdReportTabla == 2)
                {
                    foreach (var rows in mytable.Rows)
                    {
                        // Zero counts as non-negative and turns blue: text such as 12 or 0 gives
                        // blue, and -0.5 gives red. float.Parse uses the current culture, and text
                        // that does not parse aborts the whole recoloring.
                        if (float.Parse(rows.Cells[3].Text.Trim()) >= 0)
                        {
                            rows.Cells[3].Color = "#0000FF";
                            rows.Cells[4].Color = "#0000FF";
                        }
                        else
                        {
                            rows.Cells[3].Color = "#ff0000";
                            rows.Cells[4].Color = "#ff0000";

                        }
                    }
                }
                else if (IdReportTabla == 4)
                {
                    foreach (var rows in mytable.Rows)
                    {
                        if (float.Parse(rows.Cells[3].Text.Trim()) >= 0)
                        {
                            rows.Cells[3].Color = "#0000FF";
                        }
                        else
                        {
                            rows.Cells[3].Color = "#ff0000";

                        }
                    }

                }
                else if (IdReportTabla == 5)
                {
                    foreach (var rows in mytable.Rows)
                    {
                        if (float.Parse(rows.Cells[4].Text.Trim()) >= 0)
                        {
                            rows.Cells[4].Color = "#0000FF";
                            rows.Cells[5].Color = "#0000FF";
                        }
                        else
                        {
                            rows.Cells[4].Color = "#ff0000";
                            rows.Cells[5].Color = "#ff0000";

                        }
                    }

                }
                else if (IdReportTabla == 6)
                {
                    foreach (var rows in mytable.Rows)
                    {
                        if (float.Parse(rows.Cells[3].Text.Trim()) >= 0)
                        {
                            rows.Cells[3].Color = "#0000FF";
                            rows.Cells[4].Color = "#0000FF";
                        }
                        else
                        {
                            rows.Cells[3].Color = "#ff0000";
                            rows.Cells[4].Color = "#ff0000";

                        }
                    }

                }
                // Serialization drops null properties, writes camelCase names and indents the
                // output, so the rewritten Result can differ in casing and layout from the JSON
                // that came in.
                JsonSerializerSettings Jss = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver()
                    {
                        NamingStrategy = new Newtonsoft.Json.Serialization.CamelCaseNamingStrategy()
                    },
                    Formatting = Newtonsoft.Json.Formatting.Indented
                };

                table.Result = JsonConvert.SerializeObject(mytable, Jss);
            }
            catch (BusinessException ex)
            { throw ex; }
            catch (Exception ex)
            { throw new BusinessException("Error al colorear celda: " + ex.Message, ex); }

            return table;
        }

        /// <summary>
        /// Passes the current date and time to the procedure. Json.NET writes the returned
        /// DataTable as an array of objects keyed by column name.
        /// </summary>
        public string getDiasHabiles()
        {
            StoredProcedure procedure = new StoredProcedure("Reports", "InfoDiasHabilesSEL", this.Connection, this.Transaction);
            procedure.Parameters.Add("@Fecha", DbType.DateTime).Value = DateTime.Now;
            DataTable result = procedure.GetTable();
            return JsonConvert.SerializeObject(result);
        }

        public bool saveReporteEstadisticas(int IdRuta, string Fecha)
        {
            try
            {
                // ParseExact accepts only eight digits in year, month, day order under the
                // invariant culture. Text with separators or in another order throws and reaches
                // the caller as a BusinessException.
                DateTime  dt = DateTime.ParseExact(Fecha, "yyyyMMdd", CultureInfo.InvariantCulture);
                StoredProcedure procedure = new StoredProcedure("BPM", "ReporteEstadisticaUPD", this.Connection, this.Transaction);
                procedure.Parameters.Add("@IdRuta", DbType.Int32).Value = IdRuta;
                procedure.Parameters.Add("@Fecha", DbType.DateTime).Value = dt;
                procedure.Execute();
                return true;
            }
            catch (BusinessException ex)
            { throw ex; }
            catch (Exception ex)
            { throw new BusinessException("Error al colorear celda: " + ex.Message, ex); }

        }
    }
}

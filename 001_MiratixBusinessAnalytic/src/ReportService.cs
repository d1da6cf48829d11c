/*
 * Reads and saves reports, whose parameters and tables live in separate tables with their own load
 * functions and stored procedures. GetDetail loads the report row and then both child lists.
 * Update saves the header through the base class, applies each child item according to its State,
 * reloads both lists and clears the report from the cache. Parameter items pull their
 * ParameterInfo and QueryInfo through the cache-backed services on the same connection and
 * transaction. LoadTableInfo combines a table's JSON column definition with a DataTable of results
 * to produce a TableInfo of rows and formatted cells.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    /// <summary>
    /// Servicio de catálogo de los reportes (Analytic.Reports) con sus parámetros y tablas.
    /// También arma la tabla de presentación (TableInfo) con los datos de la consulta de una tabla.
    /// </summary>
    public class ReportService : CatalogService<ReportInfo>
    {
        #region Acceso

        /// <summary>
        /// Regresa los reportes a los que tiene acceso el usuario
        /// </summary>
        public List<ReportInfo> GetReportsAcceso(int idUsuario)
        {
            try
            {
                List<ReportInfo> lReports = new List<ReportInfo>();

                // fxReportsByUsuario yields the ids of the reports the user can reach. Each full
                // ReportInfo comes from GetDetailFromCache, through a new service that shares this
                // connection and transaction.
                FunctionSQL fnReportsByUsuario = new FunctionSQL("Analytic", "fxReportsByUsuario", Connection, Transaction);
                fnReportsByUsuario.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                DataTable dt = fnReportsByUsuario.GetTable();
                foreach (DataRow dr in dt.Rows)
                {
                    ReportService reportService = new ReportService(SessionID, Connection, Transaction);
                    lReports.Add(reportService.GetDetailFromCache((int)dr["IdReport"]));
                }

                return lReports;
            }
            catch (BusinessException bex)
            {
                // A BusinessException passes through with its message intact. Any other error is
                // wrapped with a generic message. Every method in this class follows the same
                // pattern.
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los reportes del usuario", ex);
            }
        }

        #endregion

        #region ReportParameter

        /// <summary>
        /// Maps each row of fxReportsParameters to a ReportParameterItem and attaches the
        /// referenced parameter and query from their caches.
        /// </summary>
        public List<ReportParameterItem> LoadReportParameters(int idReport)
        {
            try
            {
                FunctionSQL fnReportsParameters = new FunctionSQL("Analytic", "fxReportsParameters", Connection, Transaction);
                fnReportsParameters.Parameters.Add("@IdReport", DbType.Int32).Value = idReport;
                DataTable dt = fnReportsParameters.GetTable();

                List<ReportParameterItem> lParameters = new List<ReportParameterItem>();
                foreach (DataRow dr in dt.Rows)
                {
                    ReportParameterItem info = new ReportParameterItem();
                    // Each id, OnlyOne and OrderParam is cast directly, so a DBNull in any of them
                    // throws InvalidCastException. FieldValue and FieldLabel turn a DBNull into an
                    // empty string.
                    info.ID = (int)dr["IdReportParameter"];
                    info.IdParameter = (int)dr["IdParameter"];
                    info.IdDatasource = (int)dr["IdDatasource"];
                    info.IdQuery = (int)dr["IdQuery"];
                    info.FieldValue = dr["FieldValue"].ToString();
                    info.FieldLabel = dr["FieldLabel"].ToString();
                    info.OnlyOne = (bool)dr["OnlyOne"];
                    info.OrderParam = (int)dr["OrderParam"];

                    // An id of zero or less means the item has no parameter or no query, and the
                    // matching property is not loaded.
                    if (info.IdParameter > 0)
                        info.Parameter = new ParameterService(SessionID, Connection, Transaction).GetDetailFromCache(info.IdParameter);
                    if (info.IdQuery > 0)
                        info.Query = new QueryService(SessionID, Connection, Transaction).GetDetailFromCache(info.IdQuery);

                    lParameters.Add(info);
                }

                return lParameters;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los parámetros del reporte", ex);
            }
        }

        /// <summary>
        /// Inserts or updates one parameter row of the report and returns the same item object with
        /// its ID taken from the procedure.
        /// </summary>
        public ReportParameterItem UpdateReportParameter(int idReport, ReportParameterItem info)
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure("Analytic", "ReportsParametersUPD", Connection, Transaction);
                // The id is InputOutput: the item's current ID goes in, and the value the
                // procedure leaves in it is written back to info.ID after Execute.
                spUpdate.Parameters.Add("@IdReportParameter", DbType.Int32, ParameterDirection.InputOutput).Value = info.ID;
                spUpdate.Parameters.Add("@IdReport", DbType.Int32).Value = idReport;
                spUpdate.Parameters.Add("@IdParameter", DbType.Int32).Value = info.IdParameter;
                spUpdate.Parameters.Add("@IdDatasource", DbType.Int32).Value = info.IdDatasource;
                spUpdate.Parameters.Add("@IdQuery", DbType.Int32).Value = info.IdQuery;
                spUpdate.Parameters.Add("@FieldValue", DbType.String).Value = info.FieldValue;
                spUpdate.Parameters.Add("@FieldLabel", DbType.String).Value = info.FieldLabel;
                spUpdate.Parameters.Add("@OnlyOne", DbType.Boolean).Value = info.OnlyOne;
                spUpdate.Parameters.Add("@OrderParam", DbType.Int32).Value = info.OrderParam;
                spUpdate.Execute();
                info.ID = (int)spUpdate.Parameters["@IdReportParameter"].Value;
                return info;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar el parámetro del reporte", ex);
            }
        }

        public void DeleteReportParameter(int identity)
        {
            try
            {
                // Deletes one parameter row by its own id, not by report id.
                StoredProcedure spDelete = new StoredProcedure("Analytic", "ReportsParametersDEL", Connection, Transaction);
                spDelete.Parameters.Add("@IdReportParameter", DbType.Int32).Value = identity;
                spDelete.Execute();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar el parámetro del reporte", ex);
            }
        }

        #endregion

        #region ReportTable

        /// <summary>
        /// Rows are mapped only by GetReportTable. Unlike LoadTable, this does not load the Query
        /// of each table.
        /// </summary>
        public List<ReportTableItem> LoadReportTables(int idReport)
        {
            try
            {
                FunctionSQL fnReportsTables = new FunctionSQL("Analytic", "fxReportsTables", Connection, Transaction);
                fnReportsTables.Parameters.Add("@IdReport", DbType.Int32).Value = idReport;
                DataTable dt = fnReportsTables.GetTable();

                List<ReportTableItem> lTables = new List<ReportTableItem>();
                foreach (DataRow dr in dt.Rows)
                {
                    lTables.Add(GetReportTable(dr));
                }

                return lTables;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las tablas del reporte", ex);
            }
        }

        /// <summary>
        /// Carga una tabla de reporte con su consulta
        /// </summary>
        public ReportTableItem LoadTable(int idReportTable)
        {
            try
            {
                FunctionSQL fnReportsTables = new FunctionSQL("Analytic", "fxReportsTablesSEL", Connection, Transaction);
                fnReportsTables.Parameters.Add("@IdReportTable", DbType.Int32).Value = idReportTable;
                DataTable dt = fnReportsTables.GetTable();

                // An unknown id raises a BusinessException that names the id, instead of returning
                // null.
                if (dt.Rows.Count == 0)
                    throw new BusinessException("No se encontró la tabla del reporte (" + idReportTable.ToString() + ")");

                ReportTableItem table = GetReportTable(dt.Rows[0]);
                // The query is resolved only when IdQuery is positive, so a table without a query
                // comes back with Query not loaded.
                if (table.IdQuery > 0)
                    table.Query = new QueryService(SessionID, Connection, Transaction).GetDetailFromCache(table.IdQuery);

                return table;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la tabla del reporte", ex);
            }
        }

        /// <summary>
        /// Row mapper shared by LoadReportTables and LoadTable. A DBNull Definicion becomes an
        /// empty string, while a DBNull id throws on the int cast.
        /// </summary>
        private ReportTableItem GetReportTable(DataRow dr)
        {
            ReportTableItem table = new ReportTableItem();
            table.ID = (int)dr["IdReportTable"];
            table.Definicion = dr["Definicion"].ToString();
            table.IdDatasource = (int)dr["IdDatasource"];
            table.IdQuery = (int)dr["IdQuery"];
            return table;
        }

        public ReportTableItem UpdateReportTable(int idReport, ReportTableItem info)
        {
            try
            {
                StoredProcedure spUpdate = new StoredProcedure("Analytic", "ReportsTablesUPD", Connection, Transaction);
                spUpdate.Parameters.Add("@IdReportTable", DbType.Int32, ParameterDirection.InputOutput).Value = info.ID;
                spUpdate.Parameters.Add("@IdReport", DbType.Int32).Value = idReport;
                spUpdate.Parameters.Add("@Definicion", DbType.String).Value = info.Definicion;
                spUpdate.Parameters.Add("@IdDatasource", DbType.Int32).Value = info.IdDatasource;
                spUpdate.Parameters.Add("@IdQuery", DbType.Int32).Value = info.IdQuery;
                spUpdate.Execute();
                info.ID = (int)spUpdate.Parameters["@IdReportTable"].Value;
                return info;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la tabla del reporte", ex);
            }
        }

        public void DeleteReportTable(int identity)
        {
            try
            {
                // Deletes one table row by its own id.
                StoredProcedure spDelete = new StoredProcedure("Analytic", "ReportsTablesDEL", Connection, Transaction);
                spDelete.Parameters.Add("@IdReportTable", DbType.Int32).Value = identity;
                spDelete.Execute();
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar la tabla del reporte", ex);
            }
        }

        /// <summary>
        /// Arma la tabla de presentación. Las columnas salen de la definición de la tabla (un
        /// arreglo JSON de ColumnInfo); sin definición, una columna visible por cada columna de los
        /// datos. Cada renglón lleva una celda por columna, copiada de CellRow de la columna, con el
        /// valor del campo Name como texto (con el Formato de la celda o de la columna).
        /// </summary>
        public TableInfo LoadTableInfo(ReportTableItem table, DataTable data)
        {
            try
            {
                TableInfo tableInfo = new TableInfo();

                // A definition that is not blank replaces the column list with the deserialized
                // JSON. Malformed JSON, or a definition that deserializes to null so the loop
                // below fails, ends as the BusinessException from the catch.
                if (!string.IsNullOrWhiteSpace(table.Definicion))
                {
                    tableInfo.Columns = JsonConvert.DeserializeObject<List<ColumnInfo>>(table.Definicion);
                }
                else
                {
                    // Without a definition, each data column becomes a visible column whose Name
                    // and Text are the column name and whose Index is its ordinal. For example, a
                    // result with Id and Total gives columns 0 "Id" and 1 "Total".
                    foreach (DataColumn dataColumn in data.Columns)
                    {
                        ColumnInfo column = new ColumnInfo();
                        column.Name = dataColumn.ColumnName;
                        column.Text = dataColumn.ColumnName;
                        column.Index = dataColumn.Ordinal;
                        column.Visible = true;
                        tableInfo.Columns.Add(column);
                    }
                }

                for (int i = 0; i < data.Rows.Count; i++)
                {
                    DataRow dr = data.Rows[i];
                    RowInfo row = new RowInfo();
                    // DataIndex records the row's position in data.Rows.
                    row.DataIndex = i;

                    // Row.Data holds every data column, including ones the definition does not
                    // show, with DBNull turned into null.
                    Dictionary<string, object> rowData = new Dictionary<string, object>();
                    foreach (DataColumn dataColumn in data.Columns)
                    {
                        rowData.Add(dataColumn.ColumnName, dr[dataColumn] == DBNull.Value ? null : dr[dataColumn]);
                    }
                    row.Data = rowData;

                    foreach (ColumnInfo column in tableInfo.Columns)
                    {
                        CellInfo cell;
                        // A column's CellRow serves as a template that is cloned for each row, so
                        // setting Index and Text on the cell leaves the template and other rows
                        // untouched. Without a template, a new cell copies only the column's
                        // Visible flag.
                        if (column.CellRow != null)
                        {
                            cell = (CellInfo)column.CellRow.Clone();
                        }
                        else
                        {
                            cell = new CellInfo();
                            cell.Visible = column.Visible;
                        }
                        // Index always comes from the column and overrides any Index the template
                        // had.
                        cell.Index = column.Index;

                        // A defined column whose Name is not in the data gets an empty cell
                        // instead of an error.
                        object value = data.Columns.Contains(column.Name) ? dr[column.Name] : DBNull.Value;
                        // A cell format takes precedence over the column format. For example, the
                        // value 1234.5 with format N2 becomes "{0:N2}" and renders under the
                        // current culture, as 1,234.50 for English. With no format, the value's
                        // ToString is used.
                        string format = !string.IsNullOrEmpty(cell.Formato) ? cell.Formato : column.Formato;
                        if (value == DBNull.Value)
                            cell.Text = string.Empty;
                        else if (string.IsNullOrEmpty(format))
                            cell.Text = value.ToString();
                        else
                            cell.Text = string.Format("{0:" + format + "}", value);

                        row.Cells.Add(cell);
                    }

                    tableInfo.Rows.Add(row);
                }

                return tableInfo;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al armar la tabla del reporte", ex);
            }
        }

        #endregion

        #region MetodosHeredados

        public override void GetDetail(int idReport, ReportInfo report, bool checkStatus)
        {
            base.GetDetail(idReport, report, checkStatus);

            // Both child lists are loaded on every detail load. Parameters come with their
            // ParameterInfo and QueryInfo, and tables come without QueryInfo.
            report.Nombre = ItemInfo["Nombre"].ToString();
            report.Descripcion = ItemInfo["Descripcion"].ToString();
            report.Parameters = LoadReportParameters(report.Identity);
            report.Tables = LoadReportTables(report.Identity);
        }

        public override ReportInfo Update(ReportInfo report)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = report.Nombre;
            SPUpdate.Parameters.Add("@Descripcion", DbType.String).Value = report.Descripcion;
            // The header is saved first, and the children are then written against
            // retReport.Identity.
            ReportInfo retReport = base.Update(report);

            // Items in any other State, including unchanged ones, are skipped. Parameters is read
            // without a null check, unlike Tables below, so it must be set before Update is
            // called.
            foreach (ReportParameterItem item in report.Parameters)
            {
                if (item.State == "MODIFIED" || item.State == "ADDED")
                    UpdateReportParameter(retReport.Identity, item);
                else if (item.State == "DELETED")
                    DeleteReportParameter(item.ID);
            }

            foreach (ReportTableItem item in report.Tables ?? new List<ReportTableItem>())
            {
                if (item.State == "MODIFIED" || item.State == "ADDED")
                    UpdateReportTable(retReport.Identity, item);
                else if (item.State == "DELETED")
                    DeleteReportTable(item.ID);
            }

            // Reloading replaces the lists with the stored rows, so deleted items drop out and
            // added ones carry their ids. ClearCache is then called with the report id, after all
            // child writes.
            retReport.Parameters = LoadReportParameters(retReport.Identity);
            retReport.Tables = LoadReportTables(retReport.Identity);
            ClearCache(retReport.Identity);

            return retReport;
        }

        public override ReportInfo Create()
        {
            return new ReportInfo();
        }

        #endregion

        #region Constructores

        /// <summary>
        /// The connection and transaction are stored for every command and child service. The
        /// shorter constructors pass null for what they lack.
        /// </summary>
        public ReportService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Analytic", "Reports", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        public ReportService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }
        public ReportService(Guid sessionID)
            : this(sessionID, null)
        {
        }
        internal ReportService()
            : this(Guid.Empty)
        {
        }

        #endregion
    }
}

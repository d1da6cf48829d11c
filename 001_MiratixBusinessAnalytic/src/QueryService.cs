/*
 * Reads and saves queries as a catalog and runs a query's SQL sentence. GetDetail loads the name,
 * sentence, timeout and data source id, then fills the parameter list through LoadParameters,
 * which resolves each parameter id through ParameterService's cache. LoadDatasource takes a loaded
 * QueryInfo and binds the caller's values plus the parameter defaults as string parameters. It
 * then runs the sentence on this service's connection and writes the column names and types of the
 * result back into query.Columns. Update adds the query fields to SPUpdate before the base save.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Analytic
{
    /// <summary>
    /// Servicio de catálogo de las consultas (Analytic.Queries). También ejecuta la sentencia de
    /// una consulta contra la conexión con la que se construyó (la del origen de datos).
    /// </summary>
    public class QueryService : CatalogService<QueryInfo>
    {
        /// <summary>
        /// Ejecuta la sentencia de la consulta sobre la conexión de este servicio. Cada valor se
        /// envía como parámetro "@nombre"; los parámetros de la consulta que no vienen en los
        /// valores toman su valor por omisión.
        /// </summary>
        public DataTable LoadDatasource(QueryInfo query, Dictionary<string, string> values)
        {
            try
            {
                SentenceSQL sentence = new SentenceSQL(query.Sentence, Connection, Transaction);
                // A TimeWait of zero or less leaves the command timeout at its default.
                if (query.TimeWait > 0)
                    sentence.CommandTimeOut = query.TimeWait;

                // Works on a copy, so adding defaults never changes the caller's dictionary. A
                // null values argument counts as an empty one.
                Dictionary<string, string> parameters = new Dictionary<string, string>(values ?? new Dictionary<string, string>());
                foreach (ParameterInfo parameter in query.Parameters)
                {
                    // Caller values take precedence, and a default is added only when no key
                    // matches exactly. The comparison is the dictionary's default one, which is
                    // ordinal and case-sensitive.
                    if (!parameters.ContainsKey(parameter.Nombre))
                        parameters.Add(parameter.Nombre, parameter.DefaultValue);
                }
                foreach (KeyValuePair<string, string> value in parameters)
                {
                    // Keys may come with or without a leading @. For example, "fecha" and "@fecha"
                    // both bind as "@fecha". Every value is sent as DbType.String, and a null
                    // value becomes DBNull.
                    string name = value.Key.StartsWith("@") ? value.Key : "@" + value.Key;
                    sentence.Parameters.Add(name, DbType.String).Value = (object)value.Value ?? DBNull.Value;
                }

                DataTable table = sentence.GetTable();

                // Replaces query.Columns with the name and CLR type name of each result column,
                // for example "Int32" or "DateTime". This means the query's columns are known only
                // after it has run.
                List<QueryColumnInfo> columns = new List<QueryColumnInfo>();
                foreach (DataColumn column in table.Columns)
                {
                    QueryColumnInfo columnInfo = new QueryColumnInfo();
                    columnInfo.Name = column.ColumnName;
                    columnInfo.TypeName = column.DataType.Name;
                    columns.Add(columnInfo);
                }
                query.Columns = columns;

                return table;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                // Any error other than a BusinessException is wrapped with the query's name in the
                // message. A BusinessException passes through with its own message.
                throw new BusinessException("Error al ejecutar la consulta " + query.Nombre, ex);
            }
        }

        /// <summary>
        /// Regresa los parámetros de la consulta
        /// </summary>
        public List<ParameterInfo> LoadParameters(int idQuery)
        {
            try
            {
                List<ParameterInfo> lParameters = new List<ParameterInfo>();

                // Each row of fxQueriesParameters gives only an IdParameter. The full
                // ParameterInfo comes from ParameterService's cache, through a new service on the
                // same connection and transaction for each row.
                FunctionSQL fnQueriesParameters = new FunctionSQL("Analytic", "fxQueriesParameters", Connection, Transaction);
                fnQueriesParameters.Parameters.Add("@IdQuery", DbType.Int32).Value = idQuery;
                DataTable dt = fnQueriesParameters.GetTable();
                foreach (DataRow dr in dt.Rows)
                {
                    ParameterService parameterService = new ParameterService(SessionID, Connection, Transaction);
                    lParameters.Add(parameterService.GetDetailFromCache((int)dr["IdParameter"]));
                }

                return lParameters;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los parámetros de la consulta", ex);
            }
        }

        public QueryService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("Analytic", "Queries", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public QueryService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }

        public QueryService(Guid sessionID) : this(sessionID, null)
        {
        }

        internal QueryService() : this(Guid.Empty)
        {
        }

        public override void GetDetail(int idQuery, QueryInfo query, bool checkStatus)
        {
            base.GetDetail(idQuery, query, checkStatus);

            query.Nombre = ItemInfo["Nombre"].ToString();
            query.Sentence = ItemInfo["Sentence"].ToString();
            // TimeWait and IdDatasource are cast straight to int, so a DBNull in either column
            // throws InvalidCastException. That error then leaves GetDetail without being wrapped
            // here.
            query.TimeWait = (int)ItemInfo["TimeWait"];
            query.idDataSource = (int)ItemInfo["IdDatasource"];
            // Every detail load runs one more table function for the parameters, plus one cache
            // lookup per parameter.
            query.Parameters = LoadParameters(query.Identity);
        }

        public override QueryInfo Update(QueryInfo query)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = query.Nombre;
            SPUpdate.Parameters.Add("@Sentence", DbType.String).Value = query.Sentence;
            SPUpdate.Parameters.Add("@TimeWait", DbType.Int32).Value = query.TimeWait;
            SPUpdate.Parameters.Add("@IdDatasource", DbType.Int32).Value = query.idDataSource;

            return base.Update(query);
        }

        public override QueryInfo Create()
        {
            return new QueryInfo();
        }
    }
}

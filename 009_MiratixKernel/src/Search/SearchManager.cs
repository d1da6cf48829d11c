using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;

namespace Miratix.Kernel.Search
{
    ///<summary>
    /// Componente básico para realizar búsquedas
    ///</summary>
    public class SearchManager
    {
        #region Clases

        public class SearchParameter
        {
            public string Name { get; set; } 
            public DbType Type { get; set; }
            public object Value { get; set; }

            public SearchParameter(string name, DbType type)
            {
                Name = name;
                Type = type;
            }
        }

        public class SearchParameterCollection : List<SearchParameter>
        {
            /// <summary>
            /// Returns the new parameter so callers can set Value in the same statement.
            /// </summary>
            public SearchParameter Add(string parameterName, DbType parameterType)
            {
                var parameter = new SearchParameter(parameterName, parameterType);
                Add(parameter);
                return parameter;
            }
        }

        #endregion

        protected Guid SessionID;
        protected DataTable LocalTable;
        /// <summary>
        /// Información de la sesión actual
        /// </summary>
        public SessionInfo Session {get; set;}

        /// <summary>
        /// Conexión en la cual se realizará la búsqueda
        /// </summary>
        public IDbConnection Connection { get; set; }

        /// <summary>
        /// Transacción en la cual se realizará la búsqueda
        /// </summary>
        public IDbTransaction Transaction { get; set; }

        /// <summary>
        /// Determina que se utilizarán los datos de cache para realizar la búsqueda. 
        /// </summary>
        public bool UseLocalCache { get; set; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public SearchManager()
        {
            // Defaults to true, so searches filter a cached full table in memory unless a caller
            // turns this off.
            UseLocalCache = true;
        }

        /// <summary>
        /// Constructor, se especifica la sesión de seguridad y la conexión a utilizar
        /// </summary>
        public SearchManager(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            :this()
        {
            SessionID = sessionID;
            Connection = connection;
            Transaction = transaction;
            // Session is only set here. The overloads that read Session.User need this
            // constructor, not the parameterless one.
            Session = Server.Sessions[sessionID];
        }

        /// <summary>
        /// Asigna los parámetros a una ejecución de base de datos
        /// </summary>
        private void SetParameters(SentenceSQL searchSentence, SearchParameterCollection parameters)
        {
            foreach (var searchParameter in parameters)
            {
                searchSentence.Parameters.Add(searchParameter.Name, searchParameter.Type).Value = searchParameter.Value;
            }
        }

        /// <summary>
        /// Retorna la concatenación de los nombres de los parámetros, separados por coma(,)
        /// </summary>
        private string GetParametersString(SearchParameterCollection parameters)
        {
            var result = string.Empty;
            
            foreach (var searchParameter in parameters)
            {
                // For @IdUsuario and @IdSucursal this gives "@IdUsuario, @IdSucursal", in
                // collection order.
                if (result != string.Empty) result += ", ";
                result += searchParameter.Name;
            } 
            
            return result;
        }

        private string GetParametersSignature(SearchParameterCollection parameters)
        {
            var result = string.Empty;

            foreach(var searchParameter in parameters)
            {
                // There is no separator between pairs: "@IdUsuario=5@IdSucursal=2". Every Value
                // must be non-null for ToString.
                result += searchParameter.Name + "=" + searchParameter.Value.ToString();
            }

            return result;
        }

        /// <summary>
        /// Carga la tabla con información completa proveniente de la función de búsqueda indicada.
        /// Se utiliza para mantener en caché la información temporalmente, de manera que las búsquedas y ordenamientos se mantengan
        /// mientras se filtra sin necesidad de realizar un query.
        /// </summary>
        private void LoadLocalTable(string functionName, SearchParameterCollection parametros, int idBranch)
        {
            try
            {
                // The key includes parameter values, so each user and branch combination gets its
                // own cached table, for example "_SearchTable_F_@IdUsuario=5@IdSucursal=2".
                var tableName = "_SearchTable_" + functionName + "_" + GetParametersSignature(parametros);
               
                //Carga la información de la caché
                if (Server.Cache.Contains(tableName))
                    LocalTable = (DataTable)Server.Cache[tableName];
                else
                {
                    // Loads the whole result with page 0 and no conditions. Filtering, sorting and
                    // paging are then done in memory on LocalTable. The cached entry expires after
                    // one day.
                    var sql = GetSearchSentence(functionName, parametros, idBranch, 0, null, null);
                    var sentence = new SentenceSQL(sql, Connection, Transaction);
                    SetParameters(sentence, parametros);
                    LocalTable = sentence.GetTable();
                    //Agrega la tabla a la caché
                    Server.Cache.Add(tableName, LocalTable, TimeSpan.FromDays(1));
                }
            }
            catch (Exception e)
            {
                // Any failure here, including a non-DataTable cache entry, surfaces as a
                // BusinessException naming the function.
                throw new BusinessException("Error al cargar la información de búsqueda de " + functionName, e);
            }
        }

        /// <summary>
        /// Retorna el filtro de términos de búsqueda de base de datos
        /// </summary>
        public string GetSearchFilter(SearchConditionCollection conditions, bool includeWhereClause)
        {
            // With no conditions the filter is empty and no WHERE is added.
            if (conditions == null || conditions.Count == 0)
                return string.Empty;

            var fields = new List<string>();
            var aliasNumber = 0;

            var result = new StringBuilder();

            // Pass false for DataView row filters, which take the bare expression.
            if (includeWhereClause) result.Append(" WHERE ");
            
            for (var i = 0; i < conditions.Count; i++)
            {
                var condition = conditions[i];

                // Conditions are always combined with AND.
                if (i > 0) result.Append(" AND ");
                
                //Si se requiere utilizar la cache local, utilizamos el filtro del objeto.
                if (UseLocalCache)
                    result.Append(condition.ToString(true));
                else
                {
                    //De lo contrario, se cambiará en cada condición repetida su nombre de parámetro.
                    if (fields.Contains(condition.Field))
                    {
                        // A repeated field gets a suffix from one counter shared by all fields.
                        // Fecha, Fecha, Total, Total give @Fecha, @Fecha1, @Total, @Total2.
                        // SetSearchParameters numbers repeats the same way, and the two must stay
                        // in step.
                        result.Append(condition.ToString() + (aliasNumber + 1).ToString());
                        aliasNumber ++;
                    }
                    else
                    {
                        result.Append(condition.ToString());
                        fields.Add(condition.Field);
                    }
                }
            }

            return result.ToString();
        }

        //Da formato al valor del campo, específicamente si se requiere un search para el mismo
        private object FormatValue(SearchCondition condition)
        {
            // Builds LIKE patterns: "abc" becomes "abc%" for InicieCon and "%abc%" for Contenga.
            // Value must be non-null for these operators.
            if (condition.Operator == ConditionOperator.InicieCon)
                return condition.Value.ToString() + "%";
            if (condition.Operator == ConditionOperator.Contenga)
                return "%" + condition.Value.ToString() + "%";
            return condition.Value;
        }

        //Forma la sentencia de ordenamiento
        private string GetSortOrder(SortOrderCollection order, bool includeOrderByClause)
        {
            if (order != null && order.Count > 0)
            {
                var result = new StringBuilder();
                
                // With includeOrderByClause false the text can go inside OVER (ORDER BY ...).
                if (includeOrderByClause) result.Append(" ORDER BY ");

                for(var i = 0; i < order.Count; i ++)
                {
                    var sortOrder = order[i];
                    if (i > 0) result.Append(",");
                    // Each entry renders as "[Field] ASC" or "[Field] DESC", in collection order.
                    result.Append(sortOrder.ToString());
                }

                return result.ToString();
            }
            // This default is returned even when includeOrderByClause is false. Search compares
            // against this exact text to detect the default order.
            return " ORDER BY 1 DESC";
        }

        //Forma la lista de campos del ordenamiento, por ejemplo: Fecha ASC, Pedido DESC.
        private string GetSortFields(SortOrderCollection order)
        {
            // Same list as GetSortOrder, but empty when there is no sort, because DataView.Sort
            // takes column names and cannot take "ORDER BY 1".
            if (order != null && order.Count > 0)
            {
                var result = new StringBuilder();

                for (var i = 0; i < order.Count; i++)
                {
                    var sortOrder = order[i];
                    if (i > 0) result.Append(",");
                    result.Append(sortOrder.ToString());
                }
           
                return result.ToString();
            }
            else
                return string.Empty;
        }

        //Establece los parámetros para la búsqueda
        private void SetSearchParameters(SentenceSQL sentence, SearchConditionCollection conditions)
        {
            // With null conditions only the function parameters are bound.
            if (conditions == null) return;
            var i = 0;
            foreach(var c in conditions)
            {
                //Si ya existe un parámetro con el mismo nombre utilizamos alias.
                if (!sentence.Parameters.Contains("@" + c.Field.Replace(" ", "_")))
                    sentence.Parameters.Add("@" + c.Field.Replace(" ", "_"), c.GetDbType()).Value = FormatValue(c);
                else
                {
                    ++i;
                    // The shared counter i matches the suffix numbering in GetSearchFilter.
                    sentence.Parameters.Add("@" + c.Field.Replace(" ", "_") + i.ToString(), c.GetDbType()).Value = FormatValue(c);
                }
            }
        }

        //Obtiene la sentencia de búsqueda principal
        private string GetSearchSentence(string functionName, SearchParameterCollection parametros, int idBranch,  int page, SearchConditionCollection conditions, SortOrderCollection sortOrder)
        {
            var result = new StringBuilder();

            result.Append("SELECT ");
            // Server paging wraps the query: SELECT Top N * FROM (SELECT row_number() OVER (...)
            // as rownumber, * FROM F(...) WHERE ...) AS X WHERE rownumber > N*(page-1). With N =
            // 20 and page 3 this gives rows 41 to 60.
            if (page > 0 && DataServices.SupportServerPaging())
            {
                result.Append(" Top " + DataServices.PageSize().ToString());
                if (sortOrder != null && sortOrder.Count > 0)
                    result.Append(" * FROM (SELECT row_number() OVER (ORDER BY " + GetSortOrder(sortOrder, false) + ") as rownumber, ");
                else
                    result.Append(" * FROM (SELECT row_number() OVER (ORDER BY ID) as rownumber, ");
            }

            // The "*" completes either the outer SELECT or the inner "rownumber, " list.
            result.Append(" * FROM " + functionName);

            result.Append("(" + GetParametersString(parametros) + ") ");

            result.Append(GetSearchFilter(conditions, true));

            // This test must match the one above so the subquery opened there is closed.
            if (page > 0  && DataServices.SupportServerPaging())
                result.Append(") AS X WHERE rownumber > " + (DataServices.PageSize() * (page - 1)).ToString() + " ORDER BY rownumber");
            else
                result.Append(GetSortOrder(sortOrder, true));
            
            return result.ToString();
        }

        /// <summary>
        /// This overload adds the parentheses itself. The SearchParameterCollection overload leaves
        /// them to the caller.
        /// </summary>
        private string GetParametersString(FunctionSQL searchFunction)
        {
            var parameterList = new StringBuilder();
            parameterList.Append("(");
            for (var i = 0; i < searchFunction.Parameters.Count; i++)
            {
                if (i > 0)
                    parameterList.Append(",");
                parameterList.Append(searchFunction.Parameters[i].ParameterName);
            }
            parameterList.Append(")");

            return parameterList.ToString();
        }

        private string GetSearchSentence(FunctionSQL searchFunction, SearchConditionCollection conditions)
        {
            // Schema-qualified name. This form adds no ORDER BY and no paging.
            var result = "SELECT * FROM " + searchFunction.Schema + "." + searchFunction.Name;

            result += GetParametersString(searchFunction);

            result += GetSearchFilter(conditions, true);

            return result;
        }

        /// <summary>
        /// Elimina de la caché la información utilizada para filtrar
        /// </summary>
        public static void ClearTableCache(string functionName, int idBranch)
        {
            var tableName = "_SearchTable_" + functionName;
            Server.Cache.Remove(tableName);
        }

        /// <summary>
        /// Retorna la cantidad de registros que retorna la búsqueda
        /// </summary>
        public int GetTotalRecords(string functionName, SearchParameterCollection parametros, int idBranch, SearchConditionCollection conditions)
        {
            //En caso de utilización de cache, se carga la tabla y se consulta la cantidad de registros
            if (UseLocalCache)
            {
                // The cached path counts rows in memory with a filter that has no WHERE keyword.
                LoadLocalTable(functionName, parametros, idBranch);
                var filter = GetSearchFilter(conditions, false);

                var view = new DataView(LocalTable, filter, string.Empty, DataViewRowState.CurrentRows);
                
                return view.Count;
            }

            var sql = "SELECT Count(*) AS Cantidad FROM " + functionName;

            sql += "(" + GetParametersString(parametros) + ") ";

            sql += GetSearchFilter(conditions, true);

            try
            {
                var sentence = new SentenceSQL(sql, Connection, Transaction);

                SetParameters(sentence, parametros);

                SetSearchParameters(sentence, conditions);

                return (int)sentence.GetScalar();
            }
            catch (Exception e)
            {
                throw new SearchException("Error al calcular la cantidad total de registros de la búsqueda.", e);
            }
        }

        /// <summary>
        /// Retorna la cantidad de registros que retorna la búsqueda
        /// </summary>
        public int GetTotalRecords(string functionName, int idBranch, SearchConditionCollection conditions)
        {
            var parametros = new SearchParameterCollection();
            // These overloads supply @IdUsuario from the session and @IdSucursal from idBranch.
            parametros.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parametros.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return GetTotalRecords(functionName, parametros, idBranch, conditions);
        }

        /// <summary>
        /// Retorna la cantidad de registros agrupados por estatus
        /// </summary>
        public DataTable GetStatusCount(string functionName, SearchParameterCollection parametros, int idBranch, SearchConditionCollection conditions)
        {
            var result = new DataTable();
            // Always queries the database, whatever UseLocalCache says. The function must return
            // IdStatus, IdWorkflowStep and WorkflowStep.
            var sql = "SELECT IdStatus AS Status, IdWorkflowStep, WorkflowStep, Count(*) AS [RowCount] FROM " + functionName;

            sql += "(" + GetParametersString(parametros) + ") ";

            sql += GetSearchFilter(conditions, true);

            sql += " GROUP BY IdStatus, IdWorkflowStep, WorkflowStep";

            try
            {
                var sentence = new SentenceSQL(sql, Connection, Transaction);

                SetParameters(sentence, parametros);

                SetSearchParameters(sentence, conditions);

                result = sentence.GetTable("Resultado");
            }
            catch (Exception e)
            {
                throw new SearchException("Error al calcular la cantidad de registros por estatus.", e);
            }

            return result;
        }

        /// <summary>
        /// Retorna la cantidad de registros agrupados por estatus.
        /// </summary>
        public DataTable GetStatusCount(string functionName, int idBranch, SearchConditionCollection conditions)
        {
            var parametros = new SearchParameterCollection();
            parametros.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parametros.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return GetStatusCount(functionName, parametros, idBranch, conditions);
        }

        /// <summary>
        /// Retorna la cantidad de páginas que retorna la búsqueda
        /// </summary>
        public int GetNumberOfPages(string functionName, SearchParameterCollection parametros, int idBranch, SearchConditionCollection conditions)
        {
            //En caso de utilización de cache, se carga la tabla y se consulta la cantidad de registros
            if (UseLocalCache)
            {
                LoadLocalTable(functionName, parametros, idBranch);
                var filter = GetSearchFilter(conditions, false);
                var view = new DataView(LocalTable, filter, string.Empty, DataViewRowState.CurrentRows);
                // Ceiling division: 41 rows with PageSize 20 gives (41 + 19) / 20 = 3 pages. 0
                // rows gives 0 pages.
                return ((view.Count + DataServices.PageSize() - 1) / DataServices.PageSize());
            }

            var sql = "SELECT Count(*) AS Cantidad FROM " + functionName;

            sql += "(" + GetParametersString(parametros) + ") ";

            sql += GetSearchFilter(conditions, true);

            try
            {
                var sentence = new SentenceSQL(sql, Connection, Transaction);

                SetParameters(sentence, parametros);

                SetSearchParameters(sentence, conditions);

                return ((int)sentence.GetScalar() + DataServices.PageSize() - 1) / DataServices.PageSize();
            }
            catch (Exception e)
            {
                throw new SearchException("Error al calcular la cantidad de páginas del resultado de búsqueda.", e);
            }
        }

        /// <summary>
        /// Retorna la cantidad de páginas que retorna la búsqueda, resutaldo de la función SearchFunction.
        /// </summary>
        public int GetNumberOfPages(string functionName, int idBranch, SearchConditionCollection conditions)
        {
            var parametros = new SearchParameterCollection();
            parametros.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parametros.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return GetNumberOfPages(functionName, parametros, idBranch, conditions);
        }

        /// <summary>
        /// Retorna la estructura de la tabla que retorna la función de base de datos que indcia en el parámetro
        /// </summary>
        public DataTable GetSearchStructure(string functionName, SearchParameterCollection parametros)
        {
            DataTable result = null;

            // "Top 0" returns the column schema with no rows.
            var sql = "SELECT Top 0 * FROM " + functionName + "(" + GetParametersString(parametros) + ")";

            try
            {
                var sentence = new SentenceSQL(sql, Connection, Transaction);
                SetParameters(sentence, parametros);
                result = sentence.GetTable();
            }
            catch(Exception e)
            {
                throw new SearchException("Error al determinar la estructura de búsqueda (" + functionName + ")", e);
            }
            // Binary remoting format keeps the serialized schema compact.
            result.RemotingFormat = SerializationFormat.Binary;
            return result;
        }

        /// <summary>
        /// Retorna la estructura de la tabla que retorna la función de base de datos que indcia en el parámetro
        /// </summary>
        public DataTable GetSearchStructure(string functionName)
        {
            var parametros = new SearchParameterCollection();
            parametros.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parametros.Add("@IdSucursal", DbType.Int32).Value = 0;//Se usa un valor temporal, ya que este valor no se usará.            
            return GetSearchStructure(functionName, parametros);
        }

        /// <summary>
        /// Filtra el contenido de la información proveniente de la función
        /// </summary>
        public DataTable Filter(DataTable data, SearchConditionCollection conditions, SortOrderCollection sortOrder)
        {

            // Clone copies columns without rows, so the result keeps its schema even when nothing
            // matches.
            var result = data.Clone();
            try
            {
                var strWhere = GetSearchFilter(conditions, false);
                var strSort = GetSortFields(sortOrder);
                //Aplica el filtro y los ordenamientos por medio de una vista
                var view = new DataView(data, strWhere, strSort, DataViewRowState.CurrentRows);
                
                //Agrega las filas a una tabla de datos para hacer persistente la colección
                foreach(DataRowView i in view)
                {
                    // ImportRow copies each row into result rather than sharing it with data.
                    result.ImportRow(i.Row);
                }

               
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al filtrar el la información.", e);
            }

            return result;
        }

        /// <summary>
        /// Retorna la información utilizada al realizar la búsqueda
        /// </summary>
        public DataTable Search(string functionName, SearchParameterCollection parameters, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            DataTable result = null;
            
            //Utiliza la cache local
            if (UseLocalCache)
            {
                LoadLocalTable(functionName, parameters, idBranch);
                result = LocalTable.Clone();

                var strWhere = GetSearchFilter(conditions, false);
                var strSort = GetSortOrder(sortOrder, false);

                // The SQL default "ORDER BY 1 DESC" maps to the first column descending, which
                // DataView.Sort can express.
                if (strSort == string.Empty || strSort.Trim().ToUpper() == "ORDER BY 1 DESC")
                {
                    var newPkColumn = result.Columns[0];
                    strSort = newPkColumn.ColumnName + " DESC";
                }

                var view = new DataView(LocalTable, strWhere, strSort, DataViewRowState.CurrentRows);
                if (page > 0)
                {
                    // Page 3 with pageSize 20 covers view rows 40 to 59. The last page is clipped
                    // to the view. A page past the end gives an empty table because the start
                    // exceeds the end.
                    var endRow = (page-1) * pageSize;
                    var endIndex = (page*pageSize) - 1;
                    //En caso de ser el último registro, toma el resto que hubiera
                    if (endIndex >= view.Count) 
                        endIndex = view.Count - 1;
                    for (var i = endRow; i <= endIndex; i++)
                    {
                        result.ImportRow(view[i].Row);    
                    }
                }
                else
                {
                    foreach(DataRowView i in view)
                    {
                        result.ImportRow(i.Row);    
                    }
                }

                return result;
            }
            
            //Ejecuta la búsqueda a través del query directo
            var sql = GetSearchSentence(functionName, parameters, idBranch, page, conditions, sortOrder);

            try
            {
                if (page > 0)
                {
                    var sentence = new SentenceSQL(sql, Connection, Transaction);
                    SetParameters(sentence, parameters);
                    SetSearchParameters(sentence, conditions);
                    if (DataServices.SupportServerPaging())
                        result = sentence.GetTable();
                    else
                    {
                        // Without server paging, the reader skips pageSize*(page-1) rows and keeps
                        // pageSize rows. This branch uses the pageSize argument, while the
                        // server-paged SQL uses DataServices.PageSize(). result stays null if no
                        // table comes back.
                        var data = sentence.GetDataSet("SearchResult", (pageSize * (page - 1)), pageSize);
                        if (data.Tables.Count > 0) result = data.Tables[0];
                    }
                }
                else
                {
                    var sentence = new SentenceSQL(sql, Connection, Transaction);
                    SetParameters(sentence, parameters);
                    SetSearchParameters(sentence, conditions);
                    result = sentence.GetTable();
                }
            }
            catch (Exception e)
            {
                throw new SearchException("Error al ejecutar la búsqueda (" + functionName + ")", e);
            }

            return result;
        }

        /// <summary>
        /// Realiza una búsqueda: Extrae los registros de la tabla o función indicados. 
        /// Los registros vienen filtrados y ordenados. Cuando se envían los parámetros para paginación, se devuelve únicamente la página
        /// correspondiente y de no darse este dato, la información viene completa.
        /// </summary>
        /// <param name="functionName">Nombre de la tabla o función de base de datos donde se hará la búsqueda</param>
        /// <param name="conditions">Filtro de búsqueda</param>
        /// <param name="sortOrder">Ordenamiento de datos</param>
        /// <param name="page">Página inicial, enviar 0 cuando no se desea paginar</param>
        /// <param name="pageSize">Cantidad de registros por página</param>
        public DataTable Search(string functionName, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            // Requires Session, which only the three-argument constructor sets.
            var parametros = new SearchParameterCollection();
            parametros.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
            parametros.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            return Search(functionName, parametros, idBranch, conditions, sortOrder, page, pageSize);
        }
        
        /// <summary>
        /// Realiza la búsqueda en la función indicada, que debe ser una función que retorne una tabla
        /// </summary>
        public DataTable Search(FunctionSQL searchFunction, SearchConditionCollection conditions)
        {
            DataTable result = null;
            //Ejecuta la búsqueda a través del query directo
            var sql = GetSearchSentence(searchFunction, conditions);
            
            try
            {
                var sentence = new SentenceSQL(sql, Connection, Transaction);
                //Establece los parámetros de la función
                foreach (IDbDataParameter parameter in searchFunction.Parameters)
                {
                    // Function parameters are bound before the search parameters, so both sets go
                    // on the same command.
                    sentence.Parameters.Add(parameter.ParameterName, parameter.DbType).Value = parameter.Value;
                }
                
                //Establece los parámetros de la búsqueda
                SetSearchParameters(sentence, conditions);

                result = sentence.GetTable();
            }
            catch (Exception e)
            {
                throw new SearchException("Error al ejectuar la búsqueda (" + searchFunction.Schema + "." + searchFunction.Name + ")", e);
            }

            return result;
        }

        /// <summary>
        /// Realiza la búsqueda en la función indicada, que debe ser una función que retorne una tabla.
        /// Alimenta la tabla establecida en el parámetro.
        /// </summary>
        public void Search(FunctionSQL searchFunction, SearchConditionCollection conditions, DataTable table)
        {
            //Ejecuta la búsqueda a través del query directo
            var sql = GetSearchSentence(searchFunction, conditions);

            try
            {
                var sentence = new SentenceSQL(sql, Connection, Transaction);
                // Only this overload applies the function's CommandTimeOut.
                sentence.CommandTimeOut = searchFunction.CommandTimeOut;
                //Establece los parámetros de la función
                foreach (IDbDataParameter parameter in searchFunction.Parameters)
                {
                    sentence.Parameters.Add(parameter.ParameterName, parameter.DbType).Value = parameter.Value;
                }

                //Establece los parámetros de la búsqueda
                SetSearchParameters(sentence, conditions);

                // Rows go into the caller's table instead of a new one.
                sentence.Fill(table);
            }
            catch (Exception e)
            {
                throw new SearchException("Error al ejectuar la búsqueda (" + searchFunction.Schema + "." + searchFunction.Name + ")", e);
            }
        }
    }

    /// <summary>
    /// Excepción de operaciones de búsqueda
    /// </summary>
    public class SearchException : BusinessException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SearchException() { }
        /// <summary>
        /// Constructor
        /// </summary>
        public SearchException(string message) : base(message) { }
        /// <summary>
        /// Constructor
        /// </summary>
        public SearchException(Exception inner) : base(inner) { }
        /// <summary>
        /// Constructor
        /// </summary>
        public SearchException(string message, Exception inner) : base(message, inner) { }
    }
}

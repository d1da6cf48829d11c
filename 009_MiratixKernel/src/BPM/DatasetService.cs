/*
 * Loads, saves, queries and caches dataset definitions of three kinds, chosen by Tipo: "F" keeps a
 * list of label/value rows, "S" runs a stored SQL expression, and "E" builds a query that reads
 * XML fields out of Bpm.Almacen rows for one document. GetDetail builds a DatasetInfo from its
 * header, four child lists (parameters, values, entity fields, entity filters) and the column
 * names for its kind. Update writes the header through the base class, then saves and reloads each
 * child list. GetDataset, GetOfflineDataset, SearchDataset and SearchEntry each start from
 * GetDetailFromCache and branch on Tipo to a private query helper. Every database call passes on
 * the Connection and Transaction given to the constructor.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Tracing;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.Text;

namespace Miratix.Kernel.BPM
{

      #region Entidad asociada al servicio

      /// <summary>
      /// Catalog service for DatasetInfo items, registered with the base class as "BPM"/"Datasets".
      /// It adds child-list persistence, Tipo-specific data queries and a dependency check before
      /// deletion. A Tipo other than "F", "S" or "E" matches no branch, so the query methods return
      /// null and GetDetail adds no columns.
      /// </summary>
      public class DatasetService : CatalogService<DatasetInfo>
      {
            private void SaveValores(int idDataset, List<DatasetValor> valores)
            {
                  try
                  {
                        DataTable tabla = DataTableUtils.FromList(valores);

                        // Obtenemos las filas eliminadas
                        DataView deletedRows = new DataView(tabla, string.Empty, string.Empty, DataViewRowState.Deleted);
                        // A DataView filtered on Deleted exposes the original version of each
                        // deleted row, which is why row["Id"] can still be read here.
                        foreach (DataRowView row in deletedRows)
                        {
                              DbCommand spDeleted = new DbCommand("Bpm.DatasetsValoresDEL", Connection, Transaction);
                              spDeleted.CommandType = CommandType.StoredProcedure;
                              spDeleted.Parameters.Add("@ID", DbType.Int32).Value = row["Id"];
                              spDeleted.Parameters.Add("@IdDataSet", DbType.Int32).Value = idDataset;
                              spDeleted.ExecuteNonQuery();
                        }

                        // Obtenemos las filas agregadas o modificadas
                        DataView modifiedRows = new DataView(tabla, string.Empty, string.Empty, DataViewRowState.Added | DataViewRowState.ModifiedCurrent);
                        // ModifiedCurrent exposes the current version of changed rows, so the
                        // edited Etiqueta, Valor and Agrupador are sent. The same procedure is
                        // called for added and modified rows alike.
                        foreach (DataRowView row in modifiedRows)
                        {
                              DbCommand spUpdate = new DbCommand("Bpm.DatasetsValoresUPD", Connection, Transaction);
                              spUpdate.CommandType = CommandType.StoredProcedure;
                              spUpdate.Parameters.Add("@ID", DbType.Int32).Value = row["Id"];
                              spUpdate.Parameters.Add("@IdDataSet", DbType.Int32).Value = idDataset;
                              spUpdate.Parameters.Add("@Etiqueta", DbType.String).Value = row["Etiqueta"];
                              spUpdate.Parameters.Add("@Valor", DbType.String).Value = row["Valor"];
                              // GetDataset and SearchDataset filter on this number when the caller
                              // supplies an "Agrupador" parameter.
                              spUpdate.Parameters.Add("@Agrupador", DbType.Int32).Value = row["Agrupador"];
                              spUpdate.ExecuteNonQuery();
                        }

                  }
                  catch (Exception ex)
                  {
                        // A failure on any single row aborts the remaining rows and is rethrown as
                        // BusinessException, with the original kept as the inner exception.
                        throw new BusinessException("Error al actualizar el parametro del dataset", ex);
                  }
            }

            /// <summary>
            /// Reads the stored value rows of a dataset through fxDatasetsValoresDetail, sorted by
            /// Etiqueta, and maps each row to a DatasetValor. The result becomes
            /// DatasetInfo.Valores, which the "F" branches of GetDataset, SearchDataset and
            /// SearchEntry filter in memory.
            /// </summary>
            private List<DatasetValor> GetValores(int idDataset)
            {
                  List<DatasetValor> result = null;
                  try
                  {
                        FunctionSQL fxTablas = new FunctionSQL("Bpm", "fxDatasetsValoresDetail", Connection, Transaction);
                        fxTablas.Parameters.Add("@IdDataset", DbType.Int32).Value = idDataset; 
                        fxTablas.SortExpression = "Etiqueta";

                        DataTable errors = fxTablas.GetTable();
                        result = DataTableUtils.ToList<DatasetValor>(errors);
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al cargar el detalle de los valores del dataset", ex);
                  }
                  return result;
            }

            /// <summary>
            /// Loads the parameter definitions of a dataset with no sort expression, so they come
            /// back in the function's own order. GetStructure binds one SQL parameter per entry,
            /// and the Agrupador handling in Update looks only at the first entry.
            /// </summary>
            private List<DatasetParametro> GetParametros(int idDataset)
            {
                  try
                  {
                        FunctionSQL fxTablas = new FunctionSQL("Bpm", "fxDatasetsParametrosDetail", Connection, Transaction);
                        fxTablas.Parameters.Add("@IdDataset", DbType.Int32).Value = idDataset;
                        DataTable errors = fxTablas.GetTable();
                        return DataTableUtils.ToList<DatasetParametro>(errors);
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al cargar el detalle de los parametros del dataset", ex);
                  }
            }

            /// <summary>
            /// Loads the entity fields sorted by Nombre. Each field becomes one XML-extracted
            /// column in the "E" queries and one name in Columnas, in this same order.
            /// </summary>
            private List<DatasetCampo> GetCampos(int idDataset)
            {
                  try
                  {
                        FunctionSQL fxTablas = new FunctionSQL("Bpm", "fxDatasetCampos", Connection, Transaction);
                        fxTablas.Parameters.Add("@IdDataset", DbType.Int32).Value = idDataset;
                        fxTablas.SortExpression = "Nombre";

                        DataTable errors = fxTablas.GetTable();
                        return DataTableUtils.ToList<DatasetCampo>(errors);
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al cargar los campos de la entidad.", ex);
                  }
            }

            /// <summary>
            /// Loads the entity filters sorted by XmlPath into the list that GetDetail stores in
            /// FiltrosEntidad and that Update saves through SaveFiltros.
            /// </summary>
            private List<DatasetFiltro> GetFiltros(int idDataset)
            {
                  try
                  {
                        FunctionSQL fxTablas = new FunctionSQL("Bpm", "fxDatasetFiltros", Connection, Transaction);
                        fxTablas.Parameters.Add("@IdDataset", DbType.Int32).Value = idDataset;
                        fxTablas.SortExpression = "XmlPath";

                        DataTable errors = fxTablas.GetTable();
                        return DataTableUtils.ToList<DatasetFiltro>(errors);
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al cargar los filtros de la entidad.", ex);
                  }
            }

            /// <summary>
            /// Runs the same delete-then-upsert pass as SaveValores, over entity fields. Here the
            /// key is sent as an InputOutput parameter. After each call, the key returned by
            /// DatasetsCamposUPD is written back into the table row, so an added row ends up
            /// holding the key the procedure produced.
            /// </summary>
            private void SaveCampos(int idDataset, List<DatasetCampo> campos)
            {
                  try
                  {
                        DataTable tabla = DataTableUtils.FromList(campos);

                        // Obtenemos las filas eliminadas
                        DataView deletedRows = new DataView(tabla, string.Empty, string.Empty, DataViewRowState.Deleted);
                        foreach (DataRowView row in deletedRows)
                        {
                              DbCommand spDeleted = new DbCommand("Bpm.DatasetsCamposDEL", Connection, Transaction);
                              spDeleted.CommandType = CommandType.StoredProcedure;
                              // The delete is keyed by the field ID alone; unlike the values
                              // procedure, no dataset ID is sent.
                              spDeleted.Parameters.Add("@IdDatasetCampo", DbType.Int32).Value = row["ID"];
                              spDeleted.ExecuteNonQuery();
                        }

                        // Obtenemos las filas agregadas o modificadas
                        DataView modifiedRows = new DataView(tabla, string.Empty, string.Empty, DataViewRowState.Added | DataViewRowState.ModifiedCurrent);
                        foreach (DataRowView row in modifiedRows)
                        {
                              DbCommand spUpdate = new DbCommand("Bpm.DatasetsCamposUPD", Connection, Transaction);
                              spUpdate.CommandType = CommandType.StoredProcedure;
                              spUpdate.Parameters.Add("@IdDatasetCampo", DbType.Int32, ParameterDirection.InputOutput).Value = row["ID"];
                              spUpdate.Parameters.Add("@IdDataSet", DbType.Int32).Value = idDataset;
                              spUpdate.Parameters.Add("@XmlPath", DbType.String).Value = row["XmlPath"];
                              spUpdate.Parameters.Add("@Nombre", DbType.String).Value = row["Nombre"];
                              spUpdate.Parameters.Add("@IdTipoDato", DbType.Int32).Value = row["IdTipoDato"];
                              spUpdate.ExecuteNonQuery();
                              // The returned key is read after ExecuteNonQuery because output
                              // values are filled only once the command has run.
                              row["ID"] = spUpdate.Parameters["@IdDatasetCampo"].Value;
                        }
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al actualizar los campos del dataset", ex);
                  }
            }

            private void SaveFiltros(int idDataset, List<DatasetFiltro> filtros)
            {
                  try
                  {
                        DataTable tabla = DataTableUtils.FromList(filtros);

                        // Obtenemos las filas eliminadas
                        DataView deletedRows = new DataView(tabla, string.Empty, string.Empty, DataViewRowState.Deleted);
                        foreach (DataRowView row in deletedRows)
                        {
                              DbCommand spDeleted = new DbCommand("Bpm.DatasetsFiltrosDEL", Connection, Transaction);
                              spDeleted.CommandType = CommandType.StoredProcedure;
                              spDeleted.Parameters.Add("@IdDatasetFiltro", DbType.Int32).Value = row["ID"];
                              spDeleted.ExecuteNonQuery();
                        }

                        // Obtenemos las filas agregadas o modificadas
                        DataView modifiedRows = new DataView(tabla, string.Empty, string.Empty, DataViewRowState.Added | DataViewRowState.ModifiedCurrent);
                        foreach (DataRowView row in modifiedRows)
                        {
                              DbCommand spUpdate = new DbCommand("Bpm.DatasetsFiltrosUPD", Connection, Transaction);
                              spUpdate.CommandType = CommandType.StoredProcedure;
                              spUpdate.Parameters.Add("@IdDatasetFiltro", DbType.Int32, ParameterDirection.InputOutput).Value = row["ID"];
                              spUpdate.Parameters.Add("@IdDataSet", DbType.Int32).Value = idDataset;
                              spUpdate.Parameters.Add("@XmlPath", DbType.String).Value = row["XmlPath"];
                              spUpdate.Parameters.Add("@Parametro", DbType.String).Value = row["Parametro"];
                              spUpdate.Parameters.Add("@IdTipoDato", DbType.Int32).Value = row["IdTipoDato"];
                              spUpdate.ExecuteNonQuery();
                              row["ID"] = spUpdate.Parameters["@IdDatasetFiltro"].Value;
                        }
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al actualizar los filtros del dataset", ex);
                  }
            }

            /// <summary>
            /// Works from the State string each parameter carries rather than from DataTable row
            /// states, in two passes over the same list. The first pass deletes every "DELETED"
            /// entry whose ID is above zero, so a DELETED entry with ID zero or below sends
            /// nothing. The second pass inserts or updates every "ADDED" or "MODIFIED" entry.
            /// Entries with any other state are skipped.
            /// </summary>
            private void SaveParametros(int idDataset, List<DatasetParametro> Parametros)
            {
                  try
                  {
                        foreach (DatasetParametro Parametro in Parametros)
                        {
                              if (Parametro.State == "DELETED" && Parametro.ID > 0)
                                    this.DeleteParametro(idDataset, Parametro);
                        }

                        foreach (DatasetParametro Parametro in Parametros)
                        {
                              if (Parametro.State == "ADDED" || Parametro.State == "MODIFIED")
                                    this.UpdateParametro(idDataset, Parametro);
                        }
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al actualizar el parametro del dataset", ex);
                  }
            }


            /// <summary>
            /// Removes one parameter through Bpm.DatasetParametrosDEL, keyed by both dataset ID and
            /// parameter ID. This method has no try block, so its failures surface in
            /// SaveParametros, which wraps them.
            /// </summary>
            private void DeleteParametro(int idDataset, DatasetParametro Parametro)
            {
                  StoredProcedure spdeleted = new StoredProcedure("Bpm", "DatasetParametrosDEL", Connection, Transaction);
                  spdeleted.Parameters.Add("@IdDataset", DbType.Int32).Value = idDataset;
                  spdeleted.Parameters.Add("@ID", DbType.Int32).Value = Parametro.ID;
                  spdeleted.Execute();
            }


            private void UpdateParametro(int idDataset, DatasetParametro Parametro)
            {
                  StoredProcedure spupdate = new StoredProcedure("Bpm", "DatasetParametrosUPD", Connection, Transaction);
                  spupdate.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = Parametro.ID;
                  spupdate.Parameters.Add("@IdDataSet", DbType.Int32).Value = idDataset;
                  spupdate.Parameters.Add("@Nombre", DbType.String).Value = Parametro.Nombre;
                  spupdate.Parameters.Add("@Etiqueta", DbType.String).Value = Parametro.Etiqueta;
                  spupdate.Parameters.Add("@Expresion", DbType.String).Value = Parametro.Expression;
                  IDbDataParameter result = spupdate.Parameters["@ID"];
                  spupdate.Execute();
                  int idParametro = (int)result.Value;
            }

            /// <summary>
            /// Runs the dataset's OfflineExpression with no parameters bound, so that expression
            /// has to run without any. GetOfflineDataset calls it for "S" datasets. Errors are
            /// rethrown as a plain Exception, which the public caller wraps in a BusinessException.
            /// </summary>
            private DataTable GetSentenceOfflineDataset(DatasetInfo dataset)
            {
                  DataTable result = null;
                  try
                  {
                        SentenceSQL sentence = new SentenceSQL(dataset.OfflineExpression, this.Connection, this.Transaction);
                        result = sentence.GetTable();
                  }
                  catch (Exception ex)
                  {
                        throw new Exception("Error al ejecutar la sentencia SQL Offline para obtener el dataset.", ex);
                  }
                  return result;
            }

            private JObject GetEntityEntry(DatasetInfo dataset, Dictionary<string, string> parametros, string valueField, string id)
            {
                  JObject result = null;
                  DataTable table = null;
                  try
                  {

                        StringBuilder sb = new StringBuilder();
                        // Wrapping the SELECT in derived table Q lets the outer WHERE refer to
                        // aliases such as Entity_Code or a field's Nombre. A WHERE on the inner
                        // SELECT could not use those aliases.
                        sb.Append("SELECT * FROM (");
                        sb.Append("SELECT IdAlmacen AS Entity_ID, Folio AS Entity_Code, \n");
                        bool first = true;
                        // Each field becomes one column. For XmlPath "Cliente/Nombre" and Nombre
                        // "Cliente", this appends Contenido.value('(/Root/Cliente/Nombre)[1]',
                        // 'varchar(256)') AS [Cliente], which takes the first matching node's text
                        // as varchar(256). The first flag places the ", \n" separator only between
                        // columns.
                        foreach (DatasetCampo campo in dataset.CamposEntidad)
                        {
                              if (!first)
                                    sb.Append(", \n");
                              sb.Append("\t Contenido.value('(/Root/" + campo.XmlPath + ")[1]', 'varchar(256)') AS [" + campo.Nombre + "]");
                              first = false;
                        }

                        sb.Append("\nFROM Bpm.Almacen \n");
                        sb.Append("WHERE IdDocumento=" + dataset.IdDocumento.ToString() + " \n");
                        // QuoteIdentifier brackets the column name, and the id travels as the
                        // string parameter @EntryId. A null id is sent as an empty string rather
                        // than NULL, so it matches only rows whose value is empty.
                        sb.Append(") AS Q WHERE " + QuoteIdentifier(valueField) + " = @EntryId");
                        string sentencia = sb.ToString();

                        // Crear un objeto de tipo sentencia
                        SentenceSQL sentence = new SentenceSQL(sentencia, this.Connection, this.Transaction);
                        sentence.Parameters.Add("@EntryId", DbType.String).Value = id ?? string.Empty;
                        table = sentence.GetTable();

                        // Estructura de datos de entrada
                        JArray jarr = JArray.FromObject(table);
                        // JArray.FromObject on a DataTable yields one JSON object per row.
                        // FirstOrDefault gives null for an empty table, and the cast to JObject
                        // passes that null through.
                        result = (JObject)jarr.FirstOrDefault();
                  }
                  catch (Exception ex)
                  {
                        throw new Exception("Error al ejecutar la sentencia XQuery", ex);
                  }
                  return result;
            }

            /// <summary>
            /// Lists the Bpm.Almacen rows of the dataset's IdDocumento, with no row limit. Each row
            /// has Entity_ID, Entity_Code and one varchar(256) column per entity field, in
            /// CamposEntidad order, which is the same order GetDetail puts into Columnas.
            /// </summary>
            private DataTable GetEntityDataset(DatasetInfo dataset, Dictionary<string, string> parametros)
            {
                  DataTable result = null;

                  try
                  {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("SELECT IdAlmacen AS Entity_ID, Folio AS Entity_Code, \n");
                        bool first = true;
                        foreach (DatasetCampo campo in dataset.CamposEntidad)
                        {
                              if (!first)
                                    sb.Append(", \n");
                              sb.Append("\t Contenido.value('(/Root/" + campo.XmlPath + ")[1]', 'varchar(256)') AS [" + campo.Nombre + "]");
                              first = false;
                        }

                        sb.Append("\nFROM Bpm.Almacen \n");
                        // IdDocumento is an int, so its ToString text is appended directly into
                        // the WHERE clause.
                        sb.Append("WHERE IdDocumento=" + dataset.IdDocumento.ToString() + " \n");
                        string sentencia = sb.ToString();

                        // Crear un objeto de tipo sentencia
                        SentenceSQL sentence = new SentenceSQL(sentencia, this.Connection, this.Transaction);
                        result = sentence.GetTable();

                  }
                  catch (Exception ex)
                  {
                        throw new Exception("Error al ejecutar la sentencia XQuery", ex);
                  }

                  return result;
            }

            /// <summary>
            /// Search form of the entity query: the same SELECT wrapped as Q, filtered with LIKE on
            /// searchField, and capped at 30 rows by TOP 30. There is no ORDER BY, so when more
            /// rows match, SQL Server decides which 30 are returned.
            /// </summary>
            private DataTable GetEntityDataset(DatasetInfo dataset, Dictionary<string, string> parametros, string searchField, string keyword)
            {
                  DataTable result = null;

                  try
                  {
                        StringBuilder sb = new StringBuilder();
                        sb.Append("SELECT TOP 30 * FROM (");
                        sb.Append("SELECT IdAlmacen AS Entity_ID, Folio AS Entity_Code, \n");
                        bool first = true;
                        foreach (DatasetCampo campo in dataset.CamposEntidad)
                        {
                              if (!first)
                                    sb.Append(", \n");
                              sb.Append("\t Contenido.value('(/Root/" + campo.XmlPath + ")[1]', 'varchar(256)') AS [" + campo.Nombre + "]");
                              first = false;
                        }

                        sb.Append("\nFROM Bpm.Almacen \n");
                        sb.Append("WHERE IdDocumento=" + dataset.IdDocumento.ToString() + " \n");
                        // The keyword is placed between '%' signs inside SQL, so 'ana' matches any
                        // value containing ana. A null keyword becomes '', and the pattern '%%'
                        // then matches every non-null value. Any % or _ inside the keyword keeps
                        // its LIKE meaning.
                        sb.Append(") AS Q WHERE " + QuoteIdentifier(searchField) + " LIKE '%' + @SearchKeyword + '%'");
                        string sentencia = sb.ToString();

                        // Crear un objeto de tipo sentencia
                        SentenceSQL sentence = new SentenceSQL(sentencia, this.Connection, this.Transaction);
                        sentence.Parameters.Add("@SearchKeyword", DbType.String).Value = keyword ?? string.Empty;
                        result = sentence.GetTable();

                  }
                  catch (Exception ex)
                  {
                        throw new Exception("Error al ejecutar la sentencia XQuery", ex);
                  }

                  return result;
            }

            /// <summary>
            /// Looks up one entry for an "S" dataset. The stored Expresion becomes derived table Q,
            /// filtered by equality on valueField. Every parametros entry is bound as a string
            /// parameter named "@" plus its key, so the expression can refer to it. Returns the
            /// first matching row as a JObject, or null when none matches.
            /// </summary>
            private JObject GetSentenceEntry(DatasetInfo dataset, Dictionary<string, string> parametros, string valueField, string id)
            {
                  JObject result = null;
                  try
                  {
                        // Expresion is embedded as a subquery, so it has to be a single SELECT
                        // that SQL Server accepts inside FROM (...). For example, SQL Server
                        // rejects an ORDER BY without TOP inside a derived table.
                        string sentencia = "SELECT * FROM (" + dataset.Expresion + ") AS Q WHERE " + QuoteIdentifier(valueField) + " = @EntryId";

                        // Crear un objeto de tipo sentencia
                        SentenceSQL sentence = new SentenceSQL(sentencia, this.Connection, this.Transaction);
                        sentence.Parameters.Add("@EntryId", DbType.String).Value = id ?? string.Empty;

                        if (parametros != null)
                        {
                              foreach (var keypair in parametros)
                              {
                                    // For parametros {"Agrupador": "2"} this adds @Agrupador =
                                    // '2'. Every value is sent as DbType.String whatever the
                                    // column type.
                                    sentence.Parameters.Add("@" + keypair.Key, DbType.String).Value = keypair.Value;
                              }
                        }

                        DataTable table = sentence.GetTable();

                        // Estructura de datos de entrada
                        JArray jarr = JArray.FromObject(table);
                        result = (JObject)jarr.FirstOrDefault();
                  }
                  catch (Exception ex)
                  {
                        throw new Exception("Error al ejecutar la sentencia SQL para obtener el dataset.", ex);
                  }
                  return result;
            }

            private DataTable GetSentenceDataset(DatasetInfo dataset, Dictionary<string, string> parametros)
            {
                  DataTable result = null;
                  try
                  {
                        SentenceSQL sentence = new SentenceSQL(dataset.Expresion, this.Connection, this.Transaction);

                        if (parametros != null)
                        {
                              foreach (var keypair in parametros)
                              {
                                    sentence.Parameters.Add("@" + keypair.Key, DbType.String).Value = keypair.Value;
                              }
                        }

                        result = sentence.GetTable();
                  }
                  catch (Exception ex)
                  {
                        throw new Exception("Error al ejecutar la sentencia SQL para obtener el dataset.", ex);
                  }
                  return result;
            }

            private DataTable GetSentenceDataset(DatasetInfo dataset, Dictionary<string, string> parametros, string searchField, string keyword)
            {
                  DataTable result = null;
                  try
                  {
                        string sentencia = "SELECT TOP 30 * FROM (" + dataset.Expresion + ") AS Q WHERE " + QuoteIdentifier(searchField) + " like '%' + @SearchKeyword + '%'";

                        // Crear un objeto de tipo sentencia
                        SentenceSQL sentence = new SentenceSQL(sentencia, this.Connection, this.Transaction);
                        sentence.Parameters.Add("@SearchKeyword", DbType.String).Value = keyword ?? string.Empty;

                        if (parametros != null)
                        {
                              foreach (var keypair in parametros)
                              {
                                    sentence.Parameters.Add("@" + keypair.Key, DbType.String).Value = keypair.Value;
                              }
                        }

                        result = sentence.GetTable();
                  }
                  catch (Exception ex)
                  {
                        throw new Exception("Error al ejecutar la sentencia SQL para obtener el dataset.", ex);
                  }
                  return result;
            }

            /// <summary>
            /// Turns a column name into a bracketed SQL Server identifier so it can be spliced into
            /// query text. Surrounding spaces are trimmed. A name already in brackets is first
            /// unwrapped and its doubled ]] undone, so it is not bracketed twice; then each ] is
            /// doubled and the result is wrapped. Examples: "Nombre" and "[Nombre]" both give
            /// [Nombre], "a]b" gives [a]]b], and null or blank gives [].
            /// </summary>
            private static string QuoteIdentifier(string name)
            {
                  string identifier = (name ?? string.Empty).Trim();
                  // The Length > 1 check keeps a one-character name such as "[" from being
                  // unwrapped; "[" itself comes out as [[].
                  if (identifier.Length > 1 && identifier.StartsWith("[") && identifier.EndsWith("]"))
                        identifier = identifier.Substring(1, identifier.Length - 2).Replace("]]", "]");
                  return "[" + identifier.Replace("]", "]]") + "]";
            }

            /// <summary>
            /// Discovers the column names of an "S" dataset by running Expresion with every
            /// declared parameter bound to the string "0". GetDetail uses only the Columns of the
            /// returned table. The expression must therefore run when each parameter is "0";
            /// otherwise GetDetail logs the error and adds no columns.
            /// </summary>
            private DataTable GetStructure(DatasetInfo dataset)
            {
                  DataTable result = null;
                  try
                  {
                        SentenceSQL sentence = new SentenceSQL(dataset.Expresion, this.Connection, this.Transaction);
                        foreach (DatasetParametro parametro in dataset.Parametros)
                        {
                              sentence.Parameters.Add("@" + parametro.Nombre, DbType.String).Value = "0";
                        }

                        result = sentence.GetTable();

                  }
                  catch (Exception ex)
                  {
                        throw new Exception("Error al obtener la estructura de columnas del dataset.", ex);
                  }
                  return result;
            }

            /// <summary>
            /// Overload with no parameters. Its cache key ends in "_Result_" with nothing after it.
            /// </summary>
            public DataTable GetDataset(int idDataset)
            {
                  return GetDataset(idDataset, null);
            }
            

            /// <summary>
            /// Returns the full data of a dataset, from Server.Cache when the key is present.
            /// Otherwise it branches on Tipo: "F" filters the in-memory values, "S" runs the
            /// expression, and "E" runs the entity query. "F" results are cached for one day and
            /// "S" and "E" results for one minute. An unknown Tipo returns null and caches nothing.
            /// Any failure, including a missing or non-numeric Agrupador, comes back as a
            /// BusinessException naming the id.
            /// </summary>
            public DataTable GetDataset(int idDataset, Dictionary<string, string> parametros)
            {
                  DataTable result = null;
                  try
                  {
                        DatasetInfo dataset = this.GetDetailFromCache(idDataset);
                        string strparametro = string.Empty;

                        if(parametros!=null)
                        {
                              foreach(var p in parametros)
                              {
                                    // For id 5 and {"Agrupador": "2"} this yields
                                    // "9:Agrupador=1:2;", making the key CacheKeyRoot +
                                    // "5_Result_9:Agrupador=1:2;". A null value counts as length
                                    // 0.
                                    strparametro += p.Key.Length + ":" + p.Key + "=" + (p.Value ?? string.Empty).Length + ":" + p.Value + ";";
                              }
                        }
                      
                        // The cache key joins the dataset id with each parameter name and value
                        // in dictionary order, each prefixed by its length so distinct sets do
                        // not produce the same text.
                        string keycache = CacheKeyRoot + idDataset.ToString() + "_Result_" + strparametro;
                        // On a hit, the definition fetched above goes unused and the table is
                        // taken straight from the cache.
                        if (Server.Cache.Contains(keycache))
                        {
                              result = (DataTable)Server.Cache[keycache];
                        }
                        else
                        {
                              if (dataset.Tipo == "F")
                              {
                                    List<DatasetValor> valores = dataset.Valores;

                                    if (parametros != null && parametros.Count > 0)
                                    {
                                          // Any non-empty dictionary must contain an "Agrupador"
                                          // key whose value parses as an integer. A missing key or
                                          // text like "x" throws, and the catch below turns that
                                          // into a BusinessException. With Agrupador "2", only
                                          // values whose Agrupador is 2 remain.
                                          int ValorAgrupador = int.Parse(parametros["Agrupador"]);
                                          valores = dataset.Valores.FindAll((DatasetValor v) => v.Agrupador == ValorAgrupador);
                                    }

                                    result = DataTableUtils.FromList<DatasetValor>(valores);
                                    // new TimeSpan(1, 0, 0, 0) is one day, compared with one
                                    // minute (new TimeSpan(0, 0, 1, 0)) for the query-backed kinds
                                    // below.
                                    Server.Cache.Add(keycache, result, new TimeSpan(1, 0, 0, 0));
                              }
                              else if (dataset.Tipo == "S")
                              {
                                    result = this.GetSentenceDataset(dataset, parametros);
                                    Server.Cache.Add(keycache, result, new TimeSpan(0, 0, 1, 0));
                              }
                              else if (dataset.Tipo == "E")
                              {
                                    result = this.GetEntityDataset(dataset, parametros);
                                    Server.Cache.Add(keycache, result, new TimeSpan(0, 0, 1, 0));
                              }
                        }

                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al cargar el conjunto de datos: " + idDataset.ToString(), ex);
                  }
               
                  return result;
            }

            /// <summary>
            /// Returns dataset data with no caching and no caller parameters. "F" gives every value
            /// unfiltered, "S" runs OfflineExpression instead of Expresion, and "E" runs the full
            /// entity query with an empty dictionary.
            /// </summary>
            public DataTable GetOfflineDataset(int idDataset)
            {
                  DataTable result = null;
                  try
                  {
                        DatasetInfo dataset = this.GetDetailFromCache(idDataset);

                        if (dataset.Tipo == "F")
                        {
                              result = DataTableUtils.FromList<DatasetValor>(dataset.Valores);
                        }
                        else if (dataset.Tipo == "S")
                        {
                              result = this.GetSentenceOfflineDataset(dataset);
                        }
                        else if (dataset.Tipo == "E")
                        {
                              Dictionary<string, string> parametros = new Dictionary<string, string>();
                              result = this.GetEntityDataset(dataset, parametros);
                        }
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al cargar el conjunto de datos: " + idDataset.ToString(), ex);
                  }
                  return result;
            }

            /// <summary>
            /// Keyword search, never cached. For "F" the match is on Etiqueta only, using
            /// string.Contains, which is case-sensitive and ignores searchField. The Agrupador
            /// filter then applies as in GetDataset, and no 30-row limit is applied. "S" and "E" go
            /// to the SQL search helpers, which limit results to 30 rows.
            /// </summary>
            public DataTable SearchDataset(int idDataset, Dictionary<string, string> parametros, string searchField, string keyword)
            {
                  DataTable result = null;
                  try
                  {
                        DatasetInfo dataset = GetDetailFromCache(idDataset);

                        if (dataset.Tipo == "F")
                        {
                              // A null keyword makes Contains throw ArgumentNullException, and a
                              // value with a null Etiqueta throws NullReferenceException; both
                              // come back as BusinessException.
                              List<DatasetValor> valores = dataset.Valores.FindAll((DatasetValor v) => v.Etiqueta.Contains(keyword));

                              if (parametros != null && parametros.Count > 0)
                              {
                                    int ValorAgrupador = int.Parse(parametros["Agrupador"]);                                    
                                    valores = valores.FindAll((DatasetValor v) => v.Agrupador == ValorAgrupador);
                              }
                              result = DataTableUtils.FromList<DatasetValor>(valores);
                        }
                        else if (dataset.Tipo == "S")
                        {
                              result = this.GetSentenceDataset(dataset, parametros, searchField, keyword);
                        }
                        else if (dataset.Tipo == "E")
                        {
                              result = this.GetEntityDataset(dataset, parametros, searchField, keyword);
                        }
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al realizar la busqueda sobre del conjunto de datos.", ex);
                  }
                  return result;
            }

            /// <summary>
            /// Looks up one entry by its value. For "F" it matches Valor exactly against id and
            /// serializes the whole DatasetValor, ignoring valueField. For "S" and "E" the SQL
            /// helpers filter on valueField = id. Returns null when nothing matches or when Tipo is
            /// unknown.
            /// </summary>
            public JObject SearchEntry(int idDataset, Dictionary<string, string> parametros, string valueField, string id)
            {
                  JObject result = null;
                  try
                  {
                        DatasetInfo dataset = this.GetDetailFromCache(idDataset);

                        if (dataset.Tipo == "F")
                        {
                              var valor = dataset.Valores.Find((DatasetValor v) => v.Valor == id);
                              result = valor != null ? JObject.FromObject(valor) : null;
                        }
                        else if (dataset.Tipo == "S")
                        {
                              result = this.GetSentenceEntry(dataset, parametros, valueField, id);
                        }
                        else if (dataset.Tipo == "E")
                        {
                              result = this.GetEntityEntry(dataset, parametros, valueField, id);
                        }
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al realizar la busqueda de la entrada de dataset.", ex);
                  }
                  return result;
            }

            #region Contructores

            /// <summary>
            /// Registers with the base class as "BPM"/"Datasets" and keeps the connection and
            /// transaction that every command in this class is built with.
            /// </summary>
            public DatasetService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("BPM", "Datasets", sessionID)
            {
                  Connection = connection;
                  Transaction = transaction;
            }
            public DatasetService(Guid sessionID, IDbConnection connection)
                  : this(sessionID, connection, null)
            {
            }
            public DatasetService(Guid sessionID)
                  : this(sessionID, null)
            {
            }
            /// <summary>
            /// Internal parameterless form: an empty session Guid, no connection and no
            /// transaction.
            /// </summary>
            internal DatasetService()
                  : this(Guid.Empty)
            {
            }
            #endregion


            /// <summary>
            /// Asks fxDatasetDependencias for the fields that reference a dataset. The table is
            /// named "Dependencias", and Delete reads IdCampo, NamedPath and XmlTag from each row.
            /// </summary>
            private DataTable LoadDependencies(int idDataset)
            {
                  DataTable table = null;
                  try
                  {
                        FunctionSQL fxTablas = new FunctionSQL("Bpm", "fxDatasetDependencias", Connection, Transaction);
                        fxTablas.Parameters.Add("@IdDataset", DbType.Int32).Value = idDataset;
                        table = fxTablas.GetTable("Dependencias");
                  }
                  catch (Exception ex)
                  {
                        throw new BusinessException("Error al verificar las dependencias del dataset.", ex);
                  }
                  return table;
            }


            /// <summary>
            /// Deletes only when no dependency row exists. Otherwise nothing is deleted and a
            /// BusinessException lists every dependent field. For a row with IdCampo 12, NamedPath
            /// "Pedido/Cliente" and XmlTag "cliente", the line reads "ID: 12, Ruta:
            /// Pedido/Cliente@cliente".
            /// </summary>
            public override void Delete(int itemID)
            {
                  DataTable dependencias = LoadDependencies(itemID);
                  if (dependencias.Rows.Count == 0)
                        base.Delete(itemID);
                  else
                  {
                        StringBuilder msg = new StringBuilder();
                        foreach (DataRow row in dependencias.Rows)
                        {
                              msg.Append("ID: " + row["IdCampo"].ToString());
                              msg.Append(", Ruta: " + row["NamedPath"].ToString());
                              msg.Append("@" + row["XmlTag"].ToString() + "\n");
                        }
                        throw new BusinessException("No es posible eliminar el dataset (" + itemID.ToString() + ") por que los siguientes campos dependen de él: \n" + msg.ToString());
                  }
            }


            /// <summary>
            /// Fills a DatasetInfo in three steps: header fields from ItemInfo after the base call,
            /// then the four child lists, then the column names for its kind. The columns are Valor
            /// and Etiqueta for "F", the expression's own columns for "S", and Entity_ID,
            /// Entity_Code plus the field names for "E".
            /// </summary>
            public override void GetDetail(int idDataset, DatasetInfo dataset, bool checkStatus)
            {
                  base.GetDetail(idDataset, dataset, checkStatus);

                  dataset.Nombre = this.ItemInfo["Nombre"].ToString();
                  dataset.Ambito = this.ItemInfo["Ambito"].ToString();
                  // Unboxing to int or bool needs these columns to hold real values; a DBNull
                  // value throws InvalidCastException.
                  dataset.IdDocumento = (int)ItemInfo["IdDocumento"];
                  dataset.Version = (int)ItemInfo["Version"];
                  dataset.Tipo = this.ItemInfo["Tipo"].ToString();
                  dataset.Expresion = this.ItemInfo["Expresion"].ToString();
                  dataset.Objeto = (int)this.ItemInfo["Objeto"];
                  dataset.OfflineExpression = ItemInfo["OfflineExpression"].ToString();
                  dataset.Agrupador = (bool)this.ItemInfo["Agrupador"];

                  // The children load before the Tipo branch because GetStructure binds Parametros
                  // and the "E" branch reads CamposEntidad.
                  dataset.Parametros = this.GetParametros(idDataset);
                  dataset.Valores = this.GetValores(idDataset);
                  dataset.CamposEntidad = this.GetCampos(idDataset);
                  dataset.FiltrosEntidad = this.GetFiltros(idDataset);

                  if (dataset.Tipo == "F")
                  {
                        dataset.Columnas.Add("Valor");
                        dataset.Columnas.Add("Etiqueta");
                  }
                  else if (dataset.Tipo == "S")
                  {
                        // Errors here are logged and not rethrown, so a dataset whose expression
                        // cannot run with "0" parameters still loads, only without columns from
                        // this step.
                        try
                        {
                              DataTable estructura = GetStructure(dataset);
                              foreach (System.Data.DataColumn col in estructura.Columns)
                              {
                                    dataset.Columnas.Add(col.ColumnName);
                              }
                        }
                        catch (Exception ex)
                        {
                              Miratix.Kernel.Tracing.EventLog.LogException(ex);
                        }
                  }
                  else if (dataset.Tipo == "E")
                  {
                        dataset.Columnas.Add("Entity_ID");
                        dataset.Columnas.Add("Entity_Code");
                        dataset.CamposEntidad.ForEach(campo => dataset.Columnas.Add(campo.Nombre));
                  }
            }

            
            /// <summary>
            /// Saves a dataset and its children. For an "F" dataset, the Agrupador flag is tied to
            /// a parameter: with the flag on and no parameters, an "Agrupador" parameter is added;
            /// with it off, the first parameter is marked deleted. The header then goes through the
            /// base class, and each child list is saved and re-read using result.Identity.
            /// </summary>
            public override DatasetInfo Update(DatasetInfo dataset)
            {
                  // Controlar el agrupador como parámetro de un dataset de tipo Fixed
                  if (dataset.Tipo == "F" && dataset.Agrupador)
                  {
                        if (dataset.Parametros.Count == 0)
                        {
                              // This name is the key that GetDataset and SearchDataset look up in
                              // the caller's dictionary to filter values by group.
                              DatasetParametro parametro = new DatasetParametro { Etiqueta = "Agrupador", Nombre = "Agrupador" };
                              parametro.SetAdded();
                              dataset.Parametros.Add(parametro);
                        }
                  }
                  else if(dataset.Tipo == "F" && !dataset.Agrupador)
                  {
                        if (dataset.Parametros.Count > 0)
                              dataset.Parametros[0].Delete();
                  }

                  // These header values are added to the base class's SPUpdate before base.Update
                  // is called. That call supplies result.Identity, which every child save below
                  // uses.
                  SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = dataset.Nombre;
                  SPUpdate.Parameters.Add("@Ambito", DbType.String).Value = dataset.Ambito;
                  SPUpdate.Parameters.Add("@IdDocumento", DbType.Int32).Value = dataset.IdDocumento;
                  SPUpdate.Parameters.Add("@Version", DbType.Int32).Value = dataset.Version;
                  SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = dataset.Tipo;
                  SPUpdate.Parameters.Add("@Expresion", DbType.String).Value = dataset.Expresion;
                  SPUpdate.Parameters.Add("@Objeto", DbType.Int32).Value = dataset.Objeto;
                  SPUpdate.Parameters.Add("@OfflineExpression", DbType.String).Value = dataset.OfflineExpression;
                  SPUpdate.Parameters.Add("@Agrupador", DbType.Boolean).Value = dataset.Agrupador;

                  DatasetInfo result = base.Update(dataset);

                  // Each save reads the incoming dataset's list, and each reload replaces that
                  // list on result. The returned object therefore carries the keys and order from
                  // the database, such as Valores sorted by Etiqueta.
                  SaveParametros(result.Identity, dataset.Parametros);
                  result.Parametros = this.GetParametros(result.Identity);

                  SaveValores(result.Identity, dataset.Valores);
                  result.Valores = this.GetValores(result.Identity);

                  SaveCampos(result.Identity, dataset.CamposEntidad);
                  result.CamposEntidad = this.GetCampos(result.Identity);

                  SaveFiltros(result.Identity, dataset.FiltrosEntidad);
                  result.FiltrosEntidad = this.GetFiltros(result.Identity);

                  return result;
            }

            /// <summary>
            /// Rejects an empty Nombre before the base checks run. The comparison is with
            /// string.Empty, so a null Nombre is not caught here.
            /// </summary>
            protected override bool ValidateInfo(DatasetInfo dataset)
            {
                  if (dataset.Nombre == string.Empty)
                        throw new BusinessException("El nombre no puede estar vacío.");

                  return base.ValidateInfo(dataset);
            }



            /// <summary>
            /// Returns a new DatasetInfo with no fields set here.
            /// </summary>
            public override DatasetInfo Create()
            {
                  return new DatasetInfo();
            }
      }

      #endregion
}

/*
 * Runs stored queries against external data sources, either directly or by queuing them.
 * LoadDatasource reads the datasource, its type and the query over the application connection,
 * then opens a second connection to the datasource to run the query. The asynchronous overloads
 * turn JSON into a parameter dictionary and queue LoadDatasource by name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;


using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using System.Data.Common;

namespace Miratix.Business.Analytic
{
    /// <summary>
    /// Fachada que proporciona la funcionalidad de 
    /// acceso a los datos de las Consultas(Qeuries) 
    /// </summary>
    public class QueryFacade : CatalogFacade<QueryInfo, QueryService>
    {
        public QueryFacade()
            : base(new QueryService())
        {
        }

        /// <summary>
        /// Values are parameter values keyed by name and are handed unchanged to
        /// QueryService.LoadDatasource. The result stays null if any step fails and HandlException
        /// returns.
        /// </summary>
        public DataTable LoadDatasource(Guid sessionID, int idQuery, int idDatasource, Dictionary<string, string> values)
        {
            ValidateSession(sessionID);
            DataTable result = null;
            try
            {
                Connection = DataServices.OpenConnection();
                DatasourceService dss = new DatasourceService(sessionID, Connection, Transaction);
                // obtiene el detalle del origen de datos
                DatasourceInfo ds = dss.GetDetailFromCache(idDatasource);
                
                DatasourceTypeService dsts = new DatasourceTypeService(sessionID, Connection, Transaction);
                // obtiene el detalle del tipo de origen de datos
                DatasourceTypeInfo dst = dsts.GetDetailFromCache(ds.IdDatasourceType);

                QueryService qs = new QueryService(sessionID, Connection, Transaction);
                // obtiene el detalle de la consulta
                QueryInfo query = qs.GetDetailFromCache(idQuery);
                
                // Registers the datasource's connection string and type code under ds.Code, the
                // same key the inner block opens the connection by.
                DataServices.AddDataSource(ds.Code, ds.CadenaConexion, dst.Code);

                IDbConnection datasourceCon = null;
                try
                {
                    // abre la conexión a la fuente
                    datasourceCon = DataServices.OpenConnection(ds.Code);
                    QueryService qsdata = new QueryService(sessionID, datasourceCon);
                    // se ejecuta la consulta
                    result = qsdata.LoadDatasource(query, values);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // datasourceCon is still null when OpenConnection itself fails, so only a
                    // connection that was opened gets closed. The outer finally closes the
                    // application connection separately.
                    if (datasourceCon != null)
                        DataServices.CloseConnection(datasourceCon);
                }
            }
            catch (Exception e)
            {                    
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(Connection); 
            }
            return result;
        }
        
        /// <summary>
        /// Expects a JSON array of objects; for example, [{"a":"1"},{"b":"2"}] becomes a=1, b=2. A
        /// name repeated across objects makes Dictionary.Add throw, and that error, like a parse
        /// error, is wrapped in a BusinessException.
        /// </summary>
        public AsyncTaskInfo LoadAsyncDatasource(Guid sessionID,int idQuery, int idDatasource, String values)
        {
            Dictionary<String,String> parameters = new Dictionary<string, string>();
            try
            {
                try
                {
                    JArray array = JArray.Parse(values);
                    foreach (var o in array)
                    {
                        foreach (var p in ((JObject)o).Properties())
                        {                        
                            // ToString keeps a nested object or array as its JSON text.
                            parameters.Add(p.Name, p.Value.ToString());    
                        }
                    }
                    return this.LoadAsyncDatasource(sessionID, idQuery, idDatasource, parameters);
                }catch(Exception ex)
                {
                    throw new BusinessException("Error al deserializar los parámetros", ex);
                }
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            // Reached only when HandlException returns without throwing.
            return null;
        }

        public AsyncTaskInfo LoadAsyncDatasource(Guid sessionID,int idQuery, int idDatasource, Dictionary<String,String> values)
        {            
            ValidateSession(sessionID);
            AsyncTaskInfo result = null;
            try
            {
                AsyncTaskFacade atf = new AsyncTaskFacade(); 
                // The method name is a string, and the array must match LoadDatasource's
                // parameters in type and order, because renaming or reordering them is not checked
                // at compile time.
                result = atf.QueueTask(sessionID, this, "LoadDatasource", 
                                                       new object[]{sessionID, idQuery, idDatasource, values } );
            }
            catch (Exception e)
            {
                HandlException(e);
            }
            return result;
        }

    }
}

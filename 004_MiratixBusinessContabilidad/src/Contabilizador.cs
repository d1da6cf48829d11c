/*
 * Builds accounting poliza lines from business objects by evaluating C# script formulas stored on
 * a MapaDistribucion. GenerarPoliza walks an object, or each item of a List<>, and picks the map
 * details whose schema names the object's assembly and class. For each such detail it runs the
 * filter, amount, account, concept and reference scripts with a Contabilizador as script globals.
 * Scripts read data through public helpers such as GetDecimal, Suma and GetInfo, which follow
 * dotted property paths by reflection and load EntityAttribute-marked members through their
 * service. Those members are cached in Objects, which parent and child instances share.
 * GetElementos and GetDocumentoById load document objects by map or by id.
 */
using Miratix;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
namespace Miratix.Business.Contabilidad
{
    public class Contabilizador : ContabilizacionService
    {
        /// <summary>
        /// Cache of entities loaded by GetDetailInfo, keyed by a type full name, an underscore and
        /// the key's ToString, e.g. key 42 on type X.YInfo gives "X.YInfo_42". GenerarPoliza and
        /// SumaAsync hand this same dictionary to the child instances they create, so entries are
        /// shared across the evaluation.
        /// </summary>
        protected Dictionary<string, object> Objects;

        public Contabilizador(Guid sessionID)
            : this(sessionID, null, null)
        {
        }

        public Contabilizador(Guid sessionID, System.Data.IDbConnection Connection)
            : this(sessionID, Connection, null)
        {
        }

        /// <summary>
        /// Each instance starts with its own empty Objects cache; the shorter constructors pass
        /// null for the connection and transaction they lack.
        /// </summary>
        public Contabilizador(Guid sessionID, System.Data.IDbConnection Connection, IDbTransaction transaction)
            : base(sessionID, Connection, transaction)
        {
            this.Objects = new Dictionary<string, object>();
        }

        /// <summary>
        /// Object that scripts and the one-argument helpers (GetString(path), GetMemberValue(path),
        /// Suma and the rest) read from; GenerarPoliza and SumaAsync set it on a fresh child
        /// instance before evaluating a formula.
        /// </summary>
        public object Element { get; set; }

        /// <summary>
        /// Outer object kept alongside Element while walking into list items or EntidadContable
        /// members, so a formula evaluated on an inner object can still reach it; SumaAsync copies
        /// it unchanged to its children.
        /// </summary>
        public object BaseElement { get; set; }

        /// <summary>
        /// Adds one PolizaDetail per matching map detail, creating the poliza from the map's
        /// IdPolizaPerfil when null. An idMapaDistribucionDet of 0 means every detail of the map,
        /// while any other value restricts evaluation to that one detail. loadedEntidad true stops
        /// a detail from following its EntidadContable again, so that recursion goes only one level
        /// deep.
        /// </summary>
        public PolizaInfo GenerarPoliza(int idMapaDistribucion, object element, PolizaInfo poliza = null, bool loadedEntidad = false, object baseElement = null, int idMapaDistribucionDet = 0)
        {
            // A List<> is expanded item by item; each recursive call receives the same poliza
            // object, so when one is passed in all items add their lines to it.
            if (element.GetType().IsGenericType && element.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var items = element as System.Collections.IList;

                foreach (var item in items)
                {
                    var itemBase = baseElement;
                    // When baseElement is itself a list, each item becomes its own base; otherwise
                    // the shared base is kept, and with no base at all the item serves as its own.
                    if (baseElement != null && baseElement.GetType().IsGenericType && baseElement.GetType().GetGenericTypeDefinition() == typeof(List<>))
                        itemBase = item;

                    GenerarPoliza(idMapaDistribucion, item, poliza, loadedEntidad, itemBase ?? item, idMapaDistribucionDet);
                }
            }
            else
            {
                var mapaDistribucionService = new MapaDistribucionService(Session.SessionID, Connection);
                var mapaDistribucion = mapaDistribucionService.GetDetailFromCache(idMapaDistribucion);

                if (poliza == null)
                {
                    poliza = new PolizaInfo();
                    poliza.IdPolizaPerfil = mapaDistribucion.IdPolizaPerfil;
                }

                // Child evaluator whose Element is the current object; it shares this Objects
                // cache, so an entity loaded by one formula is reused by the next.
                var contabilizador = new Contabilizador(Session.SessionID, Connection, Transaction);
                contabilizador.Objects = this.Objects;
                contabilizador.Element = element;
                contabilizador.BaseElement = baseElement;

                foreach (var detail in mapaDistribucion.Details.Where(d => d.IdMapaDistribucionDet == idMapaDistribucionDet || idMapaDistribucionDet == 0))
                {
                    // A detail naming an EntidadContable is not evaluated on element itself. The
                    // path is resolved on element and only that detail is re-run on the resulting
                    // value, with the current base (or element) as BaseElement. A null member
                    // value yields no line.
                    if (!string.IsNullOrEmpty(detail.EntidadContable) && !loadedEntidad)
                    {
                        var memberValue = GetMemberValue(detail.EntidadContable, element);
                        if (memberValue != null)
                            GenerarPoliza(idMapaDistribucion, memberValue, poliza, true, baseElement ?? element, detail.IdMapaDistribucionDet);
                        continue;
                    }

                    // Only details whose schema assembly name and class full name equal element's
                    // runtime type produce lines; other details are skipped.
                    if (detail.Esquema.Ensamblado.AssemblyName == element.GetType().Assembly.GetName().Name
                        && detail.Esquema.Clase == element.GetType().FullName)
                    {
                        // A non-empty filter script that returns false skips the detail.
                        if (detail.CodeFiltro != string.Empty)
                        {
                            var filtrar = contabilizador.ContabilizarAsync<bool>(detail.CodeFiltro);
                            filtrar.Wait();


                            if (!filtrar.Result)
                            {
                                continue;
                            }
                        }

                        // The amount script decides whether a line exists at all: zero or negative
                        // results produce no line, so the sign comes only from detail.Negativo.
                        var calculaImporte = contabilizador.ContabilizarAsync<decimal>(detail.CodeImporte);
                        calculaImporte.Wait();
                        if (calculaImporte.Result <= 0) { continue; }

                        var tasks = new List<System.Threading.Tasks.Task>();

                        // Account, concept and reference scripts are optional and started
                        // together. A null task means that script was empty, so a fixed value from
                        // the detail or an empty string is used instead.
                        var idCuenta = (System.Threading.Tasks.Task<int>)null;
                        if (!string.IsNullOrEmpty(detail.CodeCuenta))
                        {
                            idCuenta = contabilizador.ContabilizarAsync<int>(detail.CodeCuenta);
                            tasks.Add(idCuenta);
                        }

                        var concepto = (System.Threading.Tasks.Task<string>)null;
                        if (!string.IsNullOrEmpty(detail.CodeConcepto.Trim()))
                        {
                            concepto = contabilizador.ContabilizarAsync<string>(detail.CodeConcepto);
                            tasks.Add(concepto);
                        }

                        var idReferencia = (System.Threading.Tasks.Task<string>)null;
                        if (!string.IsNullOrEmpty(detail.CodeIdReferencia))
                        {
                            idReferencia = contabilizador.ContabilizarAsync<string>(detail.CodeIdReferencia);
                            tasks.Add(idReferencia);
                        }

                        var referencia = (System.Threading.Tasks.Task<string>)null;
                        if (!string.IsNullOrEmpty(detail.CodeReferencia))
                        {
                            referencia = contabilizador.ContabilizarAsync<string>(detail.CodeReferencia);
                            tasks.Add(referencia);
                        }



                        System.Threading.Tasks.Task.WhenAll(tasks.ToArray());

                        var polilizaDetail = new PolizaDetail();
                        // Reading .Result blocks until each script finishes; with no account
                        // script, the detail's fixed IdCuenta is used.
                        polilizaDetail.IdCuenta = idCuenta?.Result ?? detail.IdCuenta;
                        polilizaDetail.Afectador = detail.Afectador;
                        // Negativo flips the sign of the positive amount, e.g. an amount of 150.00
                        // is stored as -150.00.
                        polilizaDetail.Importe = detail.Negativo ? (calculaImporte?.Result ?? 0) * -1 : calculaImporte.Result;
                        polilizaDetail.IdReferencia = idReferencia?.Result ?? string.Empty;
                        polilizaDetail.Referencia = referencia?.Result ?? string.Empty;
                        polilizaDetail.Orden = detail.Orden.ToString();
                        // Notas takes the concept script result, falling back to the detail's
                        // static Concepto.
                        polilizaDetail.Notas = concepto?.Result ?? detail.Concepto;
                        polilizaDetail.IdSegmentoNegocio = detail.IdSegmentoNegocio;

                        poliza.Details.Add(polilizaDetail);
                    }
                }
            }

            return poliza;
        }


        /// <summary>
        /// Evaluates formula with this instance as script globals, so the script can call its
        /// public members and read Element and BaseElement. A BusinessException passes through
        /// unchanged; any other error, including a script compilation error, is wrapped in a
        /// BusinessException.
        /// </summary>
        public async System.Threading.Tasks.Task<T> ContabilizarAsync<T>(string formula)
        {
            try
            {
                var result = await CSharpScript.EvaluateAsync<T>(formula, globals: this);
                return result;
            }
            catch (BusinessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al procesar el la formula", ex);
            }
        }

        #region Metodos que se pueden utilizar en los objetos Poliza

        /// <summary>
        /// Typed shortcuts over GetValue&lt;T&gt;; the overloads without an element argument read
        /// from Element.
        /// </summary>
        public string GetString(string path)
        {
            return GetValue<string>(path);
        }

        public string GetString(string path, object element)
        {
            return GetValue<string>(path, element);
        }

        public decimal GetDecimal(string path)
        {
            return GetValue<decimal>(path);
        }

        public decimal GetDecimal(string path, object element)
        {
            return GetValue<decimal>(path, element);
        }

        public bool GetBoolean(string path)
        {
            return GetValue<bool>(path);
        }

        public bool GetBoolean(string path, object element)
        {
            return GetValue<bool>(path, element);
        }

        public int GetInt(string path)
        {
            return GetValue<int>(path);
        }

        public int GetInt(string path, object element)
        {
            return GetValue<int>(path, element);
        }

        public T GetValue<T>(string path)
        {
            return GetValue<T>(path, Element);
        }

        /// <summary>
        /// Resolves path with GetMemberValue and returns the value as is when it already has type
        /// T; otherwise it converts it with Convert.ChangeType, e.g. an int 5 requested as decimal
        /// becomes 5m. A null value converts to null for reference types such as string but fails
        /// for value types, and that failure is wrapped in a BusinessException.
        /// </summary>
        public T GetValue<T>(string path, object element)
        {
            try
            {
                var value = GetMemberValue(path, element);
                if (value is T)
                {
                    return (T)value;
                }

                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (BusinessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el tipo de valor requerido", ex);
            }
        }

        /// <summary>
        /// Adds up formula over every object reached by following path from Element, keeping only
        /// objects for which conditions, when given, evaluates true. It blocks until the sum is
        /// done. For a path "L" naming a list of three items whose formula gives 10, 20 and 5, the
        /// result is 35; with a condition rejecting the third item, it is 30.
        /// </summary>
        public decimal Suma(string path, string formula, string conditions = null)
        {
            var taskSum = SumaAsync(path, formula, Element, conditions);
            taskSum.Wait();

            if (taskSum.IsFaulted)
            {
                var exSum = taskSum.Exception.InnerException;

                if (exSum is BusinessException)
                {
                    throw exSum;
                }
                else
                {
                    throw new BusinessException("Error al sumar los valores " + formula, exSum);
                }
            }

            return taskSum.Result;
        }

        /// <summary>
        /// Walks path one segment at a time. A segment marked with EntityAttribute is replaced by
        /// the loaded entity, a List&lt;&gt; value fans out to each item, and any other value is
        /// followed directly. At the last segment, condition and formula are each evaluated in a
        /// new Contabilizador whose Element is that object and which shares Objects and
        /// BaseElement. The formula results are added, and intermediate segments add up the
        /// recursive sums.
        /// </summary>
        protected async System.Threading.Tasks.Task<decimal> SumaAsync(string path, string formula, object element, string condition)
        {
            string[] Properties = path.Split(".".ToCharArray());
            decimal valueDecimal = 0;
            // newMemberPath is the path without its first segment, e.g. "A.B.C" leaves "B.C", and
            // "A" leaves an empty string, which marks the last segment.
            string newMemberPath = string.Join(".", Properties, 1, Properties.Length - 1);

            var Property = element.GetType().GetProperty(Properties[0]);

            // EntityAttribute is checked before the list test, so a marked property is treated as
            // a key to load rather than walked directly.
            var attribute = Property.GetCustomAttribute(typeof(EntityAttribute));

            if (attribute != null)// Si es un detalle
            {
                element = this.GetDetailInfo(Properties[0], element);
                return await this.SumaAsync(newMemberPath, formula, element, condition);
            }

            var propertyValue = Property.GetValue(element);
            if (propertyValue != null && propertyValue.GetType().IsGenericType && typeof(List<>) == propertyValue.GetType().GetGenericTypeDefinition()) // Si es una lista
            {
                var items = Property.GetValue(element) as System.Collections.IList;


                foreach (var item in items)
                {
                    if (newMemberPath == string.Empty)
                    {
                        var filtred = true;
                        // A null or empty condition lets every item through.
                        if (condition != null && condition != string.Empty)
                            filtred = await CSharpScript.EvaluateAsync<bool>(condition, globals: new Contabilizador(base.SessionID, base.Connection, base.Transaction) { Element = item, Objects = Objects, BaseElement = BaseElement });

                        if (filtred)
                        {
                            var tSum = valueDecimal;
                            var params1 = await CSharpScript.EvaluateAsync<decimal>(formula, globals: new Contabilizador(base.SessionID, base.Connection, base.Transaction) { Element = item, Objects = Objects, BaseElement = BaseElement });

                            valueDecimal = tSum + params1;
                        }
                    }
                    else
                        valueDecimal += await SumaAsync(newMemberPath, formula, item, condition);
                }
            }
            else
            {
                if (newMemberPath == string.Empty)
                {
                    var filtred = true;
                    if (condition != null && condition != string.Empty)
                        filtred = await CSharpScript.EvaluateAsync<bool>(condition, globals: new Contabilizador(base.SessionID, base.Connection, base.Transaction) { Element = Property.GetValue(element), Objects = Objects, BaseElement = BaseElement });

                    if (filtred)
                    {
                        var tSum = valueDecimal;
                        var params1 = await CSharpScript.EvaluateAsync<decimal>(formula, globals: new Contabilizador(base.SessionID, base.Connection, base.Transaction) { Element = Property.GetValue(element), Objects = Objects, BaseElement = BaseElement });

                        valueDecimal = tSum + params1;
                    }
                }
                else
                    valueDecimal = valueDecimal + await SumaAsync(newMemberPath, formula, Property.GetValue(element), condition);
            }

            return valueDecimal;
        }

        public object GetMemberValue(string path)
        {
            return GetMemberValue(path, this.Element);
        }

        /// <summary>
        /// Returns the value at a dotted path such as "A.B". If A carries EntityAttribute, its
        /// value is treated as a key, the entity is loaded through GetDetailInfo and B is read from
        /// it; otherwise B is read from A's value. At the last segment, an unknown property name
        /// gives null.
        /// </summary>
        public object GetMemberValue(string path, object element)
        {
            string[] Properties = path.Split(".".ToCharArray());
            string newValueRef = string.Join(".", Properties, 1, Properties.Length - 1);
            var Property = element.GetType().GetProperty(Properties[0]);

            if (newValueRef == string.Empty)
            {
                return Property?.GetValue(element);
            }

            var attribute = Property.GetCustomAttribute(typeof(EntityAttribute));
            if (attribute != null)// Si es un detalle
            {
                var elementNew = this.GetDetailInfo(Properties[0], element);

                return GetMemberValue(newValueRef, elementNew);
            }

            return GetMemberValue(newValueRef, Property.GetValue(element));
        }

        public object GetInfo(string path)
        {
            return GetInfo(path, this.Element);
        }

        /// <summary>
        /// Follows all but the last segment as plain property values, then returns the entity
        /// loaded for the last segment through GetDetailInfo. The result is null when that property
        /// lacks EntityAttribute. Unlike GetMemberValue, intermediate segments are not loaded as
        /// entities.
        /// </summary>
        public object GetInfo(string path, object element)
        {
            string[] Properties = path.Split(".".ToCharArray());
            string newMemberPath = string.Join(".", Properties, 1, Properties.Length - 1);
            if (newMemberPath == string.Empty)
            {
                return this.GetDetailInfo(Properties[0], element);
            }
            else
            {
                var Property = element.GetType().GetProperty(Properties[0]);


                return GetInfo(newMemberPath, Property.GetValue(element));
            }
        }

        /// <summary>
        /// Loads the entity an EntityAttribute-marked property points to, using the property value
        /// as the key. The attribute's Service type is instantiated with this session, connection
        /// and transaction, and its GetDetailFromCache (catalog services) or GetDetail (document
        /// services) is invoked with the key. Results are stored in Objects, and a lookup with the
        /// same cache key returns the stored object. Unmarked properties, and services whose base
        /// type is neither kind, give null.
        /// </summary>
        private object GetDetailInfo(string path, object element)
        {
            var Property = element.GetType().GetProperty(path);

            var attribute = Property.GetCustomAttribute(typeof(EntityAttribute));
            if (attribute != null)// Si es un detalle
            {
                var detail = Property.GetValue(element);

                var entityAttribute = (EntityAttribute)Property.GetCustomAttribute(typeof(EntityAttribute));
                var objectOnTempKey = entityAttribute.Info.FullName + "_" + detail.ToString();
                if (Objects.ContainsKey(objectOnTempKey))
                {
                    Console.WriteLine("Cache: " + objectOnTempKey);
                    return Objects[objectOnTempKey];
                }
                // The comparison is by type Name only, so any CatalogService`1 or
                // DocumentService`2 base matches whatever its type arguments.
                if (entityAttribute.Service.BaseType.Name == typeof(CatalogService<CatalogInfo>).Name || entityAttribute.Service.BaseType.Name == typeof(DocumentService<DocumentInfo<DocumentDetail>, DocumentDetail>).Name)
                {
                    object service = Activator.CreateInstance(entityAttribute.Service, base.SessionID, base.Connection, base.Transaction);

                    Console.WriteLine("Inicio " + System.DateTime.Now.ToString("HH:mm:ss.fff"));

                    System.Reflection.MethodInfo method;
                    if (entityAttribute.Service.BaseType.Name == typeof(CatalogService<CatalogInfo>).Name)
                        method = service.GetType().GetMethod("GetDetailFromCache");
                    else
                        method = service.GetType().GetMethod("GetDetail");

                    Console.WriteLine("Inicio " + System.DateTime.Now.ToString("HH:mm:ss.fff"));

                    object listElement = method.Invoke(service, new object[] { detail });

                    Console.WriteLine("GetDetail: " + listElement.GetType().FullName + "_" + detail.ToString());

                    Objects.Add(listElement.GetType().FullName + "_" + detail.ToString(), listElement);
                    return listElement;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every document referred to by the distinct IdEsquema values of the map's
        /// details; only schemas with Origen "D" contribute. For each such schema, the document
        /// class named by its DocumentType is instantiated to read KeyColumn, DocumentSchema and
        /// DocumentTable. The matching keys are queried and GetDetail is called per key on a fresh
        /// instance. Results from all schemas go into one list in schema order.
        /// </summary>
        public List<object> GetElementos(int idMapaDistribucion, SearchConditionCollection conditions, string baseCondition = null)
        {
            try
            {
                List<object> elementos = new List<object>();
                var mapaDistribucionService = new MapaDistribucionService(Session.SessionID, Connection);
                var mapaDistribucion = mapaDistribucionService.GetDetailFromCache(idMapaDistribucion);

                var idsEsquema = mapaDistribucion.Details.Select(r => r.IdEsquema).Distinct().ToList();

                #region Se obtienen los tipos de documentos participantes
                foreach (var idEsquema in idsEsquema)
                {
                    var esquemaService = new EsquemaService(Session.SessionID, Connection, Transaction);
                    var esquema = esquemaService.GetDetailFromCache(idEsquema);

                    if (esquema.Origen == "D")
                    {
                        var documentTypeService = new Miratix.Kernel.Business.DocumentTypeService(Session.SessionID, Connection, Transaction);
                        var documentType = documentTypeService.GetDetailFromCache(esquema.IdTipoDocumento);

                        object algo2 = Activator.CreateInstance(Type.GetType(documentType.DocumentClass + ", " + documentType.Ensamblado.AssemblyName), base.SessionID, base.Connection, base.Transaction);

                        if (algo2 == null)
                        {
                            throw new Exception("No se encontró una clase con el nombre [" + documentType.DocumentClass + "] en el ensamblado [" + documentType.Ensamblado.AssemblyName + "]");
                        }

                        string keyColumn = algo2.GetType().GetProperty("KeyColumn").GetValue(algo2)?.ToString();
                        string docSchema = algo2.GetType().GetProperty("DocumentSchema").GetValue(algo2)?.ToString();
                        string docTable = algo2.GetType().GetProperty("DocumentTable").GetValue(algo2)?.ToString();

                        var manager = new SearchManager();
                        // conditions become a filter string only when given; the flag passed to
                        // GetSearchFilter is true only when no baseCondition is supplied.
                        var filters = (conditions != null ? manager.GetSearchFilter(conditions, baseCondition == null) : string.Empty);

                        var sqlQuery = new System.Text.StringBuilder();

                        // With keyColumn Id, schema s, table t, baseCondition "x = 1" and filters
                        // "y = 2", this builds "select * from (select Id from s.t WHERE x = 1 AND
                        // y = 2) Entidad ". Without baseCondition, the filter text follows the
                        // table name directly and no WHERE is added here.
                        sqlQuery.Append("select * from (");
                        sqlQuery.Append("select ");
                        sqlQuery.Append(keyColumn);
                        sqlQuery.Append(" from ");
                        sqlQuery.Append(docSchema);
                        sqlQuery.Append(".");
                        sqlQuery.Append(docTable);
                        sqlQuery.Append(" ");
                        if (baseCondition != null)
                        {
                            sqlQuery.Append("WHERE ");
                            sqlQuery.Append(baseCondition);
                            if (!string.IsNullOrWhiteSpace(filters))
                            {
                                sqlQuery.Append(" AND ");
                                sqlQuery.Append(filters);
                            }
                        }
                        else
                        {
                            sqlQuery.Append(filters);
                        }
                        sqlQuery.Append(") Entidad ");

                        var ssql = new Miratix.Data.SentenceSQL(sqlQuery.ToString(), Connection, Transaction);
                        var data = ssql.GetTable();

                        foreach (DataRow dataRow in data.Rows)
                        {
                            var id = dataRow[keyColumn];
                            object algo = Activator.CreateInstance(Type.GetType(documentType.DocumentClass + ", " + documentType.Ensamblado.AssemblyName), base.SessionID, base.Connection, base.Transaction);
                            System.Reflection.MethodInfo method = algo.GetType().GetMethod("GetDetail");

                            object element = method.Invoke(algo, new object[] { id });

                            elementos.Add(element);
                        }
                    }
                }
                #endregion

                return elementos;
            }
            catch (BusinessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el mapa de distribución de la póliza", ex);
            }
        }

        /// <summary>
        /// Loads one document by id using the map's own IdEsquema rather than those of its details;
        /// schemas whose Origen is not "D" give null. The document class is instantiated through
        /// its DocumentType, and its GetDetail is invoked with idDocumento.
        /// </summary>
        public object GetDocumentoById(int idMapaDistribucion, string idDocumento)
        {
            try
            {
                var mapaDistribucionService = new MapaDistribucionService(Session.SessionID, Connection);
                var mapaDistribucion = mapaDistribucionService.GetDetailFromCache(idMapaDistribucion);

                var esquemaService = new EsquemaService(Session.SessionID, Connection, Transaction);
                var esquema = esquemaService.GetDetailFromCache(mapaDistribucion.IdEsquema);

                if (esquema.Origen == "D")
                {
                    var documentTypeService = new Miratix.Kernel.Business.DocumentTypeService(Session.SessionID, Connection, Transaction);
                    var documentType = documentTypeService.GetDetailFromCache(esquema.IdTipoDocumento);

                    object algo2 = Activator.CreateInstance(Type.GetType(documentType.DocumentClass + ", " + documentType.Ensamblado.AssemblyName), base.SessionID, base.Connection, base.Transaction);

                    if (algo2 == null)
                    {
                        throw new Exception("No se encontró una clase con el nombre [" + documentType.DocumentClass + "] en el ensamblado [" + documentType.Ensamblado.AssemblyName + "]");
                    }

                    string keyColumn = algo2.GetType().GetProperty("KeyColumn").GetValue(algo2)?.ToString();
                    string docSchema = algo2.GetType().GetProperty("DocumentSchema").GetValue(algo2)?.ToString();
                    string docTable = algo2.GetType().GetProperty("DocumentTable").GetValue(algo2)?.ToString();

                    object service = Activator.CreateInstance(Type.GetType(documentType.DocumentClass + ", " + documentType.Ensamblado.AssemblyName), base.SessionID, base.Connection, base.Transaction);
                    System.Reflection.MethodInfo method = service.GetType().GetMethod("GetDetail");
                    object detail = method.Invoke(service, new object[] { idDocumento });
                    return detail;
                }
                else
                    return null;
            }
            catch (BusinessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener los detalles del documento", ex);
            }
        }
        #endregion
    }
}

/*
 * Manages BPM document types and their data: user and group permissions, numbered versions with
 * list columns and custom actions, field trees, and document instances keyed by folio that move
 * through workflow steps. Instance content travels as JSON built from the version's field
 * definitions, is turned into XML by DocumentInstance.CreateXMLDocument for storage through
 * AlmacenUPD, and is rebuilt into JSON from that XML on load. A custom IDocumentActions class,
 * loaded by reflection from the version's assembly, is called on creation, draft saves, step
 * changes and collection edits. Every helper service created here receives this instance's
 * Connection and Transaction, so the work of one call shares the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Xml;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Serialization;
using Miratix.Kernel.Tracing;
using Miratix.Kernel.Configuration;
using Miratix.Kernel.Custom;
using Miratix.Kernel;
using Miratix.Kernel.Security;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Adds, on top of the catalog operations inherited from CatalogService&lt;DocumentoInfo&gt;,
    /// the tables keyed by document id and version; the constructors point the base at the BPM
    /// Documentos catalog.
    /// </summary>
    public class DocumentoService : CatalogService<DocumentoInfo>
    {
        /// <summary>
        /// Writes one permission row per DataTable row through DocumentosUsuariosUPD. The table
        /// needs IdUsuario, IdSucursal and the three Boolean columns Crear, Modificar and Eliminar,
        /// and a DBNull in any of those three makes the cast throw. An empty table writes nothing.
        /// Rows run one by one inside the service's Transaction, so a failure part way leaves the
        /// earlier rows written until the caller rolls back. Every error surfaces as a
        /// BusinessException.
        /// </summary>
        public void SaveUsuarios(int idDocumento, DataTable Usuarios)
        {
            try
            {
                foreach (DataRow row in Usuarios.Rows)
                {
                    // A new StoredProcedure per row gives each call its own set of six parameters.
                    StoredProcedure SP = new StoredProcedure("BPM", "DocumentosUsuariosUPD", Connection, Transaction);
                    SP.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                    // IdUsuario and IdSucursal are passed through as stored in the row, without a
                    // cast, while the three flags are unboxed to Boolean.
                    SP.Parameters.Add("@IdUsuario", DbType.Int32).Value = row["IdUsuario"];
                    SP.Parameters.Add("@IdSucursal", DbType.Int32).Value = row["IdSucursal"];
                    SP.Parameters.Add("@Crear", DbType.Boolean).Value = (Boolean)row["Crear"];
                    SP.Parameters.Add("@Modificar", DbType.Boolean).Value = (Boolean)row["Modificar"];
                    SP.Parameters.Add("@Eliminar", DbType.Boolean).Value = (Boolean)row["Eliminar"];
                    SP.Execute();
                }
            }
            catch (Exception ex)
            {
               	throw new BusinessException("Error al ejecutar el almacenado" + ex);
            }
        }

        /// <summary>
        /// Same row-by-row pattern as SaveUsuarios through DocumentosGruposUsuarioUPD, keyed by
        /// IdGrupo instead of IdUsuario and IdSucursal; the same DBNull rule applies to the three
        /// Boolean flags.
        /// </summary>
        public void SaveGruposUsuario(int idDocumento, DataTable GruposUsuario)
        {
            try
            {
                foreach (DataRow row in GruposUsuario.Rows)
                {
                    StoredProcedure SP = new StoredProcedure("BPM", "DocumentosGruposUsuarioUPD", Connection, Transaction);
                    SP.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                    SP.Parameters.Add("@IdGrupo", DbType.Int32).Value = row["IdGrupo"];
                    SP.Parameters.Add("@Crear", DbType.Boolean).Value = (Boolean)row["Crear"];
                    SP.Parameters.Add("@Modificar", DbType.Boolean).Value = (Boolean)row["Modificar"];
                    SP.Parameters.Add("@Eliminar", DbType.Boolean).Value = (Boolean)row["Eliminar"];
                    SP.Execute();
                }
            }
            catch (Exception ex)
            {
               	throw new BusinessException("Error al ejecutar el almacenado" + ex);
            }
        }

        /// <summary>
        /// Returns the table produced by fxDocumentosUsuariosList for one document; the FunctionSQL
        /// here is built with the Connection only, without the Transaction that the write methods
        /// pass.
        /// </summary>
        public DataTable LoadUsuarios(int idDocumento)
        {
            DataTable ret = new DataTable();
            try
            {
                FunctionSQL fx = new FunctionSQL("BPM", "fxDocumentosUsuariosList", Connection);
                fx.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                // The empty DataTable created above is only a starting value; any failure throws,
                // so a returned table always comes from GetTable.
                ret = fx.GetTable();
            }
            catch (Exception ex)
            {
               	throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Group counterpart of LoadUsuarios, reading fxDocumentosGruposUsuarioList through the
        /// same Connection-only FunctionSQL.
        /// </summary>
        public DataTable LoadGruposUsuario(int idDocumento)
        {
            DataTable ret = new DataTable();
            try
            {
                FunctionSQL fx = new FunctionSQL("BPM", "fxDocumentosGruposUsuarioList", Connection);
                fx.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                ret = fx.GetTable();
            }
            catch (Exception ex)
            {
               	throw new BusinessException("Error al cargar la informacion" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Calls DocumentosUsuariosDEL with the document, the user and IdSucursal, the same three
        /// key values SaveUsuarios sends for each row.
        /// </summary>
        public void RemoveUsuario(int idDocumento, int idUsuario, int idSucursal)
        {
            try
            {
                StoredProcedure ordenSP = new StoredProcedure("BPM", "DocumentosUsuariosDEL", Connection, Transaction);
                ordenSP.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                ordenSP.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                ordenSP.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                ordenSP.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + ex);
            }
        }

        /// <summary>
        /// Calls DocumentosGruposUsuarioDEL for one document and group within the service's
        /// Transaction.
        /// </summary>
        public void RemoveGrupoUsuario(int idDocumento, int idGrupoUsuario)
        {
            try
            {
                StoredProcedure ordenSP = new StoredProcedure("BPM", "DocumentosGruposUsuarioDEL", Connection, Transaction);
                ordenSP.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                ordenSP.Parameters.Add("@IdGrupoUsuario", DbType.Int32).Value = idGrupoUsuario;
                ordenSP.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al ejecutar el almacenado" + ex);
            }
        }

        /// <summary>
        /// Lists the documents returned by fxDocumentosByUser for a user and IdSucursal, ordered by
        /// Nombre through SortExpression, and maps each row to a DocumentoItem with the ToList
        /// extension. Failures keep the original exception as InnerException.
        /// </summary>
        public List<DocumentoItem> LoadDocumentsByUser(int idSucursal, int idUsuario)
        {
            List<DocumentoItem> ret = null;
            try
            {
                // Built with both Connection and Transaction, so the read runs inside any open
                // transaction.
                FunctionSQL qsp = new FunctionSQL("Bpm", "fxDocumentosByUser", Connection, Transaction);
                qsp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                qsp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                qsp.SortExpression = "Nombre";
                DataTable tabla = qsp.GetTable();
                ret = tabla.ToList<DocumentoItem>();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar los documentos a los que tiene acceso el usuario", err);
            }
            return ret;
        }

        /// <summary>
        /// Maps each row of fxDocumentoVersiones for the document to a VersionItem; this is the
        /// light list, while LoadVersion fills a full VersionInfo with columns, actions and
        /// workflow start data.
        /// </summary>
        public List<VersionItem> LoadVersiones(int idDocumento)
        {
            List<VersionItem> items = null;
            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxDocumentoVersiones", Connection, Transaction);
                fx.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                DataTable tabla = fx.GetTable();
                items = tabla.ToList<VersionItem>();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de versiones del documento.", err);
            }
            return items;
        }

        public VersionInfo SaveVersion(int idDocumento, VersionInfo version)
        {
            VersionInfo ret = null;
            try
            {
                StoredProcedure sp = new StoredProcedure("Bpm", "VersionesUPD", Connection, Transaction);
                sp.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                // InputOutput lets the procedure replace the number sent with the one it stores.
                sp.Parameters.Add("@Version", DbType.Int32, ParameterDirection.InputOutput).Value = version.Version;
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = version.Fecha;
                sp.Parameters.Add("@ClaseBusiness", DbType.String).Value = version.ClaseBusiness;
                sp.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = version.IdEnsamblado;
                sp.Parameters.Add("@IdFormaBorrador", DbType.Int32).Value = version.IdFormaBorrador;
                sp.Parameters.Add("@IdStartStep", DbType.Int32).Value = version.IdStartStep;
                if (version.StartShape != null)
                {
                    // The workflow service shares this session, connection and transaction, so the
                    // shape and the version row commit or roll back together.
                    WorkflowService wfSrv = new WorkflowService (SessionID, Connection, Transaction);
                    int idShape = wfSrv.SaveShape(version.StartShape);
                    sp.Parameters.Add("@IdStartShape", DbType.Int32).Value = idShape;
                }
                else
                {
                    sp.Parameters.Add("@IdStartShape", DbType.Int32).Value = 0;
                }
                // The editor recorded is always the session user; version.UserUpdate from the
                // caller is not sent.
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
                // Read only after Execute, since that is when the output value is available.
                int vers = (int)sp.Parameters["@Version"].Value;
                // Columns are saved after the version row so they use the final version number;
                // SaveColumns acts on each column's State flag.
                SaveColumns(idDocumento, vers, version.Columns);
                // Reloading returns what was stored, including columns and actions, rather than
                // the object that was sent.
                ret = LoadVersion(idDocumento, vers);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al guardar la versión del documento.", err);
            }
            return ret;
        }

        /// <summary>
        /// Builds a full VersionInfo: the fxVersionSEL row, the workflow start step and shape, the
        /// assembly record, the list columns and the custom actions. Only the first row is read.
        /// When no row exists, the BusinessException thrown inside is caught by the same catch and
        /// wrapped again, so callers see the generic message with the specific one as
        /// InnerException.
        /// </summary>
        public VersionInfo LoadVersion(int idDocumento, int version)
        {
            VersionInfo ret = new VersionInfo();
            DataTable tablaVersion = null;
            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxVersionSEL", Connection, Transaction);
                fx.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                fx.Parameters.Add("@Version", DbType.Int32).Value = version;
                tablaVersion = fx.GetTable();
                if (tablaVersion.Rows.Count > 0)
                {
                    DataRow rowVersion = tablaVersion.Rows[0];
                    // Direct casts: a DBNull in any of these columns throws InvalidCastException,
                    // which the catch wraps.
                    ret.Version = (int)rowVersion["Version"];
                    ret.Fecha = (DateTime)rowVersion["Fecha"];
                    ret.ClaseBusiness = rowVersion["ClaseBusiness"].ToString();
                    ret.IdEnsamblado = (int)rowVersion["IdEnsamblado"];
                    ret.IdFormaBorrador = (int)rowVersion["IdFormaBorrador"];
                    ret.UserUpdate = (int)rowVersion["UserUpdate"];
                    ret.IdStartStep = (int)rowVersion["IdStartStep"];
                    ret.IdStartShape = (int)rowVersion["IdStartShape"];
                    // The start shape is loaded only together with a start step; an IdStartShape
                    // with IdStartStep 0 is kept as an id while StartShape stays unset.
                    if (ret.IdStartStep > 0)
                    {
                        WorkflowService wfSrv = new WorkflowService(SessionID, Connection, Transaction);
                        ret.StartStep = wfSrv.GetWorkflowStep(idDocumento, version, ret.IdStartStep);
                        ret.StartShape = wfSrv.LoadShape(ret.IdStartShape);
                    }
                    // Ensamblado is filled only here, and GetCustomActions reads its AssemblyName,
                    // so versions passed there must come from this method.
                    if (ret.IdEnsamblado > 0)
                    {
                        EnsambladoService ensamSrv = new EnsambladoService(SessionID, Connection, Transaction);
                        ret.Ensamblado = ensamSrv.GetDetailFromCache(ret.IdEnsamblado);
                    }
                    // Columns and actions are loaded for every version found, regardless of the
                    // start step or assembly.
                    ret.Columns = LoadListColumns(idDocumento, version);
                    ret.Actions = LoadAcciones(idDocumento, version);
                }
                else
                {
                    throw new BusinessException("No existe la versión especificada.");
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la información de la versión", err);
            }
            return ret;
        }

        /// <summary>
        /// Asks fxActiveVersion for the number of the document's active version and loads it with
        /// LoadVersion. A result of 0 or less throws, and that exception, like a null or DBNull
        /// scalar failing the int cast, is wrapped by the catch into the generic message.
        /// </summary>
        public VersionInfo LoadActiveVersion(int idDocumento)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxActiveVersion", Connection, Transaction);
                fx.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                int version = (int)fx.GetScalar();
                if (version > 0) return LoadVersion(idDocumento, version);
                else throw new BusinessException("No se encontró una versión liberada para producción.");
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la versión activa del documento.", err);
            }
        }

        public VersionInfo UpdateVersion(int idDocumento, VersionInfo version)
        {
            VersionInfo ret = null;
            try
            {
                StoredProcedure sp = new StoredProcedure("Bpm", "VersionesUPD", Connection, Transaction);
                sp.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                sp.Parameters.Add("@Version", DbType.Int32, ParameterDirection.InputOutput).Value = version.Version;
                sp.Parameters.Add("@Fecha", DbType.DateTime).Value = System.DateTime.Today;
                sp.Parameters.Add("@ClaseBusiness", DbType.String).Value = version.ClaseBusiness;
                sp.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = version.IdEnsamblado;
                sp.Parameters.Add("@IdFormaBorrador", DbType.Int32).Value = version.IdFormaBorrador;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
                int vers = (int)sp.Parameters["@Version"].Value;
                SaveColumns(idDocumento, vers, version.Columns);
                ret = LoadVersion(idDocumento, vers);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al guardar la información de la versión", err);
            }
            return ret;
        }

        /// <summary>
        /// Builds a VersionInfo from JSON text without touching the database. Fecha arrives as an
        /// Int64 and is turned into a DateTime by JavascriptDateConverter with this session's id;
        /// Columns is written back to text and deserialized as List&lt;VersionColumn&gt;. Every key
        /// read here must be present, since converting a missing token throws and ends in the
        /// wrapping BusinessException; start step, shape and actions are not read.
        /// </summary>
        public VersionInfo CreateVersion(string json)
        {
            try
            {
                VersionInfo version = new VersionInfo();
                JObject jsonVersion = JObject.Parse(json);
                version.Version = (int)jsonVersion["Version"];
                version.Fecha = JavascriptDateConverter.GetDate((Int64)jsonVersion["Fecha"], SessionID);
                version.Columns = JsonConvert.DeserializeObject<List<VersionColumn>>(jsonVersion["Columns"].ToString());
                version.ClaseBusiness = jsonVersion["ClaseBusiness"].ToString();
                version.IdEnsamblado = (int)jsonVersion["IdEnsamblado"];
                version.IdFormaBorrador = (int)jsonVersion["IdFormaBorrador"];
                version.UserUpdate = (int)jsonVersion["UserUpdate"];

                return version;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear una instancia de version a través de JSON.", err);
            }
        }

        /// <summary>
        /// Maps fxVersionColumnas for one document and version to VersionColumn objects;
        /// LoadVersion stores them in Columns, and CreateDocumentQuery later turns each into a
        /// query column.
        /// </summary>
        private List<VersionColumn> LoadListColumns(int idDocumento, int version)
        {
            List<VersionColumn> ret = null;
            try
            {
                FunctionSQL fxColumnas = new FunctionSQL("Bpm", "fxVersionColumnas", Connection, Transaction);
                fxColumnas.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                fxColumnas.Parameters.Add("@Version", DbType.Int32).Value = version;
                DataTable tablaCol = fxColumnas.GetTable();
                ret = tablaCol.ToList<VersionColumn>();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de columnas de la versión", err);
            }
            return ret;
        }

        /// <summary>
        /// Maps fxVersionAcciones for one document and version to UnboundAction objects for
        /// LoadVersion's Actions list.
        /// </summary>
        private List<UnboundAction> LoadAcciones(int idDocumento, int version)
        {
            List<UnboundAction> ret = null;
            try
            {
                FunctionSQL fxColumnas = new FunctionSQL("Bpm", "fxVersionAcciones", Connection, Transaction);
                fxColumnas.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                fxColumnas.Parameters.Add("@Version", DbType.Int32).Value = version;
                DataTable tablaCol = fxColumnas.GetTable();
                ret = tablaCol.ToList<UnboundAction>();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar las acciones personalizadas del documento", err);
            }
            return ret;
        }

        /// <summary>
        /// Applies the client's change flags to the stored columns: every column with State DELETED
        /// and an ID above 0 is deleted by ID, then every ADDED or MODIFIED column is sent to
        /// VersionColumnasUPD. Columns in any other state are left alone, and a DELETED column with
        /// ID 0 is skipped. Example: ID and state pairs {5 DELETED, 0 ADDED, 0 DELETED, 7
        /// unchanged} give one delete of 5 and one upsert of the added column. A null list throws
        /// and is wrapped.
        /// </summary>
        private void SaveColumns(int idDocumento, int idVersion, List<VersionColumn> columns)
        {
            try
            {
                // State is compared as exact, case-sensitive text.
                columns.FindAll(col => col.ID > 0 && col.State == "DELETED").ForEach(col =>
                    {
                        StoredProcedure sp = new StoredProcedure("Bpm", "VersionColumnasDEL", Connection, Transaction);
                        sp.Parameters.Add("@IdVersionColumna", DbType.Int32).Value = col.ID;
                        sp.Execute();
                    }
                );
                columns.FindAll(col => col.State == "ADDED" || col.State == "MODIFIED").ForEach(col =>
                    {
                        StoredProcedure sp = new StoredProcedure("Bpm", "VersionColumnasUPD", Connection, Transaction);
                        // The column's ID is sent as is, so an ADDED column carries whatever ID
                        // the client gave it; the same idDocumento and version go with every
                        // column.
                        sp.Parameters.Add("@IdVersionColumna", DbType.Int32).Value = col.ID;
                        sp.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                        sp.Parameters.Add("@Version", DbType.Int32).Value = idVersion;
                        sp.Parameters.Add("@HeaderText", DbType.String).Value = col.HeaderText;
                        sp.Parameters.Add("@FieldName", DbType.String).Value = col.FieldName;
                        sp.Parameters.Add("@XmlPath", DbType.String).Value = col.XmlPath;
                        sp.Parameters.Add("@Widt", DbType.Int32).Value = col.Width;
                        sp.Execute();
                    }
                );
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al actualizar las columnas de la versión", err);
            }
        }

        /// <summary>
        /// Turns a JSON array of objects with FieldInfo, FieldValue and Children into a
        /// DocumentNode tree, one level per recursive call. FieldInfo and Children must be present
        /// on every element, since ToString on a missing key throws; FieldValue is optional. A new
        /// CampoService per element builds both the CampoInfo and the typed value.
        /// </summary>
        private List<DocumentNode> DeserializeFields(JArray jsonArray)
        {
            List<DocumentNode> ret = new List<DocumentNode>();
            foreach (JToken jsonNode in jsonArray)
            {
                DocumentNode node = new DocumentNode();
                // Each token is reparsed as a JObject from its text, so an array element that is
                // not an object fails here.
                JObject jNode = JObject.Parse(jsonNode.ToString());
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                //Infomración de campo
                string jInfo = jNode["FieldInfo"].ToString();
                node.FieldInfo = srv.Create(jInfo);
                //Información del valor
                if (!node.FieldInfo.ComplexType && jNode["FieldValue"] != null && jNode["FieldValue"].ToString() != String.Empty)
                {
                    string jValue = jNode["FieldValue"].ToString();
                    node.FieldValue = srv.CreateFieldValue(node.FieldInfo.TipoDato, jValue);
                }
                //Hijos
                string jChildren = jNode["Children"].ToString();
                JArray children = JArray.Parse(jChildren);
                node.Children = DeserializeFields(children);
                ret.Add(node);
            }
            return ret;
        }

        /// <summary>
        /// Public entry for DeserializeFields: parses the text as a JSON array and wraps any parse
        /// or field error in a single BusinessException.
        /// </summary>
        public List<DocumentNode> DeserializeVersionFields(string json)
        {
            try
            {
                JArray jsonArray = JArray.Parse(json);
                List<DocumentNode> ret = DeserializeFields(jsonArray);
                return ret;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al deserializar la estructura de nodos.", err);
            }
        }

        /// <summary>
        /// Saves one sibling list of the field tree, depth first, filling in parent ids and
        /// positions. Orden restarts at 1 in each list, IdPadre is the parent's Identity (0 at the
        /// top), and spaces are removed from XmlTag. Example: a top list [A, B] where B has child C
        /// saves A with Orden 1 and IdPadre 0, B with Orden 2 and IdPadre 0, then C with Orden 1
        /// and IdPadre set to B's saved Identity.
        /// </summary>
        private void SaveFields(int idDocumento, int version, List<DocumentNode> campos, int idParent)
        {
            int orden = 0;
            foreach (DocumentNode campo in campos)
            {
                // Incremented before use, so the first sibling gets Orden 1.
                orden++;
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                campo.FieldInfo.IdDocumento = idDocumento;
                campo.FieldInfo.Version = version;
                campo.FieldInfo.IdPadre = idParent;
                campo.FieldInfo.Orden = orden;
                // Spaces anywhere are dropped, so a tag typed as 'Fecha Entrega' becomes
                // 'FechaEntrega'; Trim then removes other leading or trailing whitespace such as
                // tabs.
                campo.FieldInfo.XmlTag = campo.FieldInfo.XmlTag.Replace(" ", "").Trim();
                // Update's result replaces campo.FieldInfo; the Referencia held before the call is
                // copied back onto that result, so the returned tree keeps the caller's value.
                int saveIdDataset = campo.FieldInfo.Referencia;
                campo.FieldInfo = srv.Update(campo.FieldInfo);
                campo.FieldInfo.Referencia = saveIdDataset;
                // Children are saved after their parent because they need the parent's Identity,
                // which is only known from Update's result.
                if (campo.Children.Count > 0) SaveFields(idDocumento, version, campo.Children, campo.FieldInfo.Identity);
            }
        }

        /// <summary>
        /// Deletes the removed field ids first, then saves the whole tree from the top with parent
        /// 0. The same list passed in is returned, now holding the FieldInfo objects returned by
        /// each Update. Deletion and saving run in the service's Transaction, and any failure is
        /// wrapped once.
        /// </summary>
        public List<DocumentNode> SaveVersionFields(int idDocumento, int version, List<DocumentNode> campos, List<int> camposEliminados)
        {
            try
            {
                foreach (int idCampo in camposEliminados)
                {
                    CampoService srv = new CampoService(SessionID, Connection, Transaction);
                    srv.Delete(idCampo);
                }
                SaveFields(idDocumento, version, campos, 0);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al guardar la información de campos de la versión.", err);
            }
            return campos;
        }

        /// <summary>
        /// Maps fxDocumentoCampos to CampoItem objects and then decorates each one: a TipoDatoItem
        /// copied from TipoDatoService's GetDetailFromCache when IdTipoDato is above 0, and the
        /// Dataset detail from DatasetService when IdDataset is above 0. Items with 0 in either id
        /// keep those properties unset. The services are created per item inside the ForEach, all
        /// on this connection and transaction.
        /// </summary>
        public List<CampoItem> LoadFieldList(int idDocumento, int version)
        {
            List<CampoItem> items = null;
            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxDocumentoCampos", Connection, Transaction);
                fx.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                fx.Parameters.Add("@Version", DbType.Int32).Value = version;
                DataTable tabla = fx.GetTable();
                items = tabla.ToList<CampoItem>();
                items.ForEach(field =>
                    {
                        if (field.IdTipoDato > 0)
                        {
                            TipoDatoService tipoDatoSrv = new TipoDatoService(SessionID, Connection, Transaction);
                            TipoDatoInfo tipoInfo = tipoDatoSrv.GetDetailFromCache(field.IdTipoDato);
                            // Only ID, Codigo, Nombre and Tag are copied from the TipoDatoInfo
                            // into the lighter item.
                            field.TipoDato = new TipoDatoItem();
                            field.TipoDato.ID = tipoInfo.Identity;
                            field.TipoDato.Codigo = tipoInfo.Code;
                            field.TipoDato.Nombre = tipoInfo.Nombre;
                            field.TipoDato.Tag = tipoInfo.Tag;
                        }
                        if (field.IdDataset > 0)
                        {
                            DatasetService dsSrv = new DatasetService(SessionID, Connection, Transaction);
                            field.Dataset = dsSrv.GetDetailFromCache(field.IdDataset);
                        }
                    }
                );
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de campos del documento.", err);
            }
            return items;
        }

        /// <summary>
        /// Reads the field tree below idPadre with one LoadChildren query per level and a full
        /// GetDetail, with checkStatus false, per field, recursing on each field's Identity. Every
        /// field, simple or complex, gets a Children list, empty when LoadChildren returns no rows;
        /// FieldValue is not set.
        /// </summary>
        private List<DocumentNode> LoadFields(int idDocumento, int version, int idPadre)
        {
            List<DocumentNode> ret = new List<DocumentNode>();
            CampoService srv = new CampoService(SessionID, Connection, Transaction);
            DataTable tablaCampos = srv.LoadChildren(idDocumento, version, idPadre);
            foreach (DataRow rowCampo in tablaCampos.Rows)
            {
                DocumentNode node = new DocumentNode();
                CampoInfo campoInfo = new CampoInfo();
                srv.GetDetail((int)rowCampo["Identity"], campoInfo, false);
                node.FieldInfo = campoInfo;
                // Recursion is keyed on Identity, so each deeper level costs one more query per
                // field.
                node.Children = LoadFields(idDocumento, version, (int)rowCampo["Identity"]);
                ret.Add(node);
            }
            return ret;
        }

        /// <summary>
        /// Loads the field tree under idCampoRaiz through LoadFields; 0 matches the IdPadre that
        /// SaveFields gives top-level fields. Failures are wrapped once here, since LoadFields has
        /// no catch of its own.
        /// </summary>
        [Obsolete("Utilizar método LoadVersionFields de CampoService")]
        public List<DocumentNode> LoadVersionFields(int idDocumento, int version, int idCampoRaiz)
        {
            List<DocumentNode> ret = null;
            try
            {
                ret = LoadFields(idDocumento, version, idCampoRaiz);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la estructura de campos de la versión.", err);
            }
            return ret;
        }

        /// <summary>
        /// Appends one line of generated script: identLevel tab characters, the code, then CR LF.
        /// Example: level 1 with 'x = 1;' appends a tab, x = 1; and CR LF; a level of 0 or less
        /// appends no tabs.
        /// </summary>
        private void AddCodeLine(int identLevel, string code, StringBuilder script)
        {
            for (int i = 0; i < identLevel; i++) script.Append("\t");
            script.Append(code);
            script.Append("\r\n");
        }

        /// <summary>
        /// Returns the JavaScript literal text used as a field's starting value: 0 for INT, BIGINT
        /// and DECIMAL and for DATETIME, DATE and TIME, the quoted text 'false' for BOOLEAN, and
        /// two single quotes for any other tag. Tags are compared exactly, so a lower-case tag
        /// falls back to the empty-string literal.
        /// </summary>
        private string GetObservableDefault(CampoInfo fieldInfo)
        {
            string ret = "''";
            if (fieldInfo.TipoDato.Tag == "INT" || fieldInfo.TipoDato.Tag == "BIGINT" || fieldInfo.TipoDato.Tag == "DECIMAL") ret = "0";
            if (fieldInfo.TipoDato.Tag == "DATETIME" || fieldInfo.TipoDato.Tag == "DATE" || fieldInfo.TipoDato.Tag == "TIME") ret = "0";
            if (fieldInfo.TipoDato.Tag == "BOOLEAN") ret = "'false'";
            return ret;
        }

        /// <summary>
        /// Generates a JavaScript constructor named className with one this.XmlTag assignment per
        /// node, and appends the constructors for complex children after it, so each nested type
        /// follows the function that uses it. Complex nodes become an empty ko.observableArray when
        /// Coleccion is set and a new ClassPath() otherwise; FILE and IMAGE become a FileInfo
        /// object, LOCATION a Position object, the rest a ko.observable of GetObservableDefault's
        /// literal. Example: complex Cliente with ClassPath ClienteType and STRING child Nombre
        /// gives DocumentModel with this.Cliente = new ClienteType(); then ClienteType with
        /// this.Nombre = ko.observable('');.
        /// </summary>
        private string CreateObjectScript(List<DocumentNode> docNodes, string className)
        {
            StringBuilder script = new StringBuilder();
            StringBuilder innerObjects = new StringBuilder();
            AddCodeLine(0, "function " + className + "() {", script);
            foreach (DocumentNode node in docNodes)
            {
                // Complex nodes recurse even when Coleccion is set, so a collection still gets a
                // constructor for its ClassPath, built from its children.
                if (node.FieldInfo.ComplexType)
                {
                    string newScript = CreateObjectScript(node.Children, node.FieldInfo.ClassPath);
                    innerObjects.Append(newScript);
                    if (node.FieldInfo.Coleccion) AddCodeLine(1, "this." + node.FieldInfo.XmlTag + " = ko.observableArray([]);", script);
                    else AddCodeLine(1, "this." + node.FieldInfo.XmlTag + " = new " + node.FieldInfo.ClassPath + "();", script);
                }
                else
                {
                    if (node.FieldInfo.TipoDato.Tag == "IMAGE" || node.FieldInfo.TipoDato.Tag == "FILE")
                        AddCodeLine(1, "this." + node.FieldInfo.XmlTag + " = new miratix.kernel.business.FileInfo();", script);
                    else if (node.FieldInfo.TipoDato.Tag == "LOCATION")
                        AddCodeLine(1, "this." + node.FieldInfo.XmlTag + " = new miratix.kernel.geolocation.Position();", script);
                    else
                    {
                        AddCodeLine(1, "this." + node.FieldInfo.XmlTag + " = ko.observable(" + GetObservableDefault(node.FieldInfo) + ");", script);
                        // Fields bound to a dataset get a second observable, XmlTag plus
                        // _DISPLAY_VALUE, starting as an empty string next to the stored value.
                        if (node.FieldInfo.IdDataset > 0) AddCodeLine(1, "this." + node.FieldInfo.XmlTag + "_DISPLAY_VALUE = ko.observable('');", script);
                    }
                }
            }
            AddCodeLine(0, "}", script);
            // A blank line separates this constructor from the nested ones that follow.
            script.Append("\r\n");
            script.Append(innerObjects.ToString());
            return script.ToString();
        }

        /// <summary>
        /// Produces the script for the field tree under idCampoRaiz with DocumentModel as the top
        /// constructor name. The fields are read through a second DocumentoService built on the
        /// same session, connection and transaction.
        /// </summary>
        public string CreateViewModelScript(int idDocumento, int version, int idCampoRaiz)
        {
            try
            {
                DocumentoService docSrv = new DocumentoService(SessionID, Connection, Transaction);
                List<DocumentNode> nodes = docSrv.LoadVersionFields(idDocumento, version, idCampoRaiz);
                string ret = CreateObjectScript(nodes, "DocumentModel");
                return ret;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al generar el script para la generación del View Model.", err);
            }
        }

        /// <summary>
        /// Checks one required value by its type tag and appends a message naming the field when it
        /// is missing. STRING fails on null or whitespace; INT and BIGINT fail on 0 only when bound
        /// to a dataset, unboxing the value as Int64; FILE and IMAGE fail when the FileValue has
        /// neither Content nor a non-empty ID; ENTITY fails on an empty Guid. Other tags always
        /// pass.
        /// </summary>
        private bool RequiredValidation(DocumentNode docNode, StringBuilder errors)
        {
            bool ret = true;
            if (docNode.FieldInfo.TipoDato.Tag == "STRING" && (docNode.FieldValue.Value == null || docNode.FieldValue.Value.ToString().Trim() == String.Empty)) ret = false;
            if ((docNode.FieldInfo.TipoDato.Tag == "INT" || docNode.FieldInfo.TipoDato.Tag == "BIGINT") && docNode.FieldInfo.IdDataset > 0 && (Int64)docNode.FieldValue.Value == 0) ret = false;
            if (docNode.FieldInfo.TipoDato.Tag == "FILE" || docNode.FieldInfo.TipoDato.Tag == "IMAGE")
            {
                FileValue fileValue = (FileValue)docNode.FieldValue;
                // A file counts as present when either new content is attached or it already has a
                // stored ID.
                if (fileValue.File.Content == null && fileValue.File.ID == Guid.Empty) ret = false;
            }
            if (docNode.FieldInfo.TipoDato.Tag == "ENTITY" && (Guid)docNode.FieldValue.Value == Guid.Empty) ret = false;
            if (!ret) errors.Append("El campo [" + docNode.FieldInfo.Nombre + "] es requerido.\n");
            return ret;
        }

        /// <summary>
        /// Tests a non-empty value against RegularExpression, trimming both the value and the
        /// pattern; null or blank values pass and are left to RequiredValidation. Regex.IsMatch
        /// succeeds on a match anywhere in the text, so a pattern such as \d{3} accepts ab123
        /// unless it is anchored with ^ and $.
        /// </summary>
        private bool RegExValidation(DocumentNode docNode, StringBuilder errors)
        {
            bool ret = true;
            if (docNode.FieldValue.Value != null && docNode.FieldValue.Value.ToString().Trim() != String.Empty && !System.Text.RegularExpressions.Regex.IsMatch(docNode.FieldValue.Value.ToString().Trim(), docNode.FieldInfo.RegularExpression.Trim())) ret = false;
            if (!ret) errors.Append("El campo [" + docNode.FieldInfo.Nombre + "] no tiene el formato correcto.\n");
            return ret;
        }

        /// <summary>
        /// Passes when the trimmed text is at most Longitud characters; a null value passes.
        /// Example: with Longitud 5, the value ' abcdef ' trims to 6 characters and fails with the
        /// maximum-length message.
        /// </summary>
        private bool LengthValidation(DocumentNode docNode, StringBuilder errors)
        {
            bool ret = true;
            if (docNode.FieldValue.Value != null) ret = (docNode.FieldValue.Value.ToString().Trim().Length <= docNode.FieldInfo.Longitud);
            if (!ret) errors.Append("La longitud máxima del campo [" + docNode.FieldInfo.Nombre + "] es de " + docNode.FieldInfo.Longitud.ToString() + ".\n");
            return ret;
        }

        /// <summary>
        /// Checks a value against LimiteInferior and LimiteSuperior by type tag and appends a
        /// message on failure. INT and BIGINT convert with Convert.ToInt64 and DECIMAL with
        /// Convert.ToDecimal, so a null value is checked as 0. For DATE and DATETIME both limits
        /// are numbers turned into DateTime by JavascriptDateConverter.GetDate and compared with
        /// the full value; TIME compares only minutes since midnight. Example: a TIME value of
        /// 14:30 is 870 minutes and passes limits of 08:00 and 18:00, which are 480 and 1080.
        /// </summary>
        private bool RangeValidation(DocumentNode docNode, StringBuilder errors)
        {
            bool ret = true;
            if (docNode.FieldInfo.TipoDato.Tag == "INT" | docNode.FieldInfo.TipoDato.Tag == "BIGINT")
            {
                Int64 Valor = Convert.ToInt64(docNode.FieldValue.Value);
                if (Valor < docNode.FieldInfo.LimiteInferior | Valor > docNode.FieldInfo.LimiteSuperior)
                {
                    ret = false;
                    errors.Append("El valor del campo [" + docNode.FieldInfo.Nombre + "] debe estar entre los valores: " + docNode.FieldInfo.LimiteInferior.ToString() + " y " + docNode.FieldInfo.LimiteSuperior.ToString() + "\n");
                }
            }
            if (docNode.FieldInfo.TipoDato.Tag == "DECIMAL")
            {
                decimal Valor = Convert.ToDecimal(docNode.FieldValue.Value);
                if (Valor < docNode.FieldInfo.LimiteInferior | Valor > docNode.FieldInfo.LimiteSuperior)
                {
                    ret = false;
                    errors.Append("El valor del campo [" + docNode.FieldInfo.Nombre + "] debe estar entre los valores: " + docNode.FieldInfo.LimiteInferior.ToString() + " y " + docNode.FieldInfo.LimiteSuperior.ToString() + "\n");
                }
            }
            if (docNode.FieldInfo.TipoDato.Tag == "DATE" | docNode.FieldInfo.TipoDato.Tag == "DATETIME")
            {
                // Date and time values are unboxed directly as DateTime, so they must already hold
                // a DateTime.
                DateTime Valor = (DateTime)docNode.FieldValue.Value;
                DateTime LimiteIni = JavascriptDateConverter.GetDate(Convert.ToInt64(docNode.FieldInfo.LimiteInferior));
                DateTime LimiteFin = JavascriptDateConverter.GetDate(Convert.ToInt64(docNode.FieldInfo.LimiteSuperior));
                if (Valor < LimiteIni | Valor > LimiteFin)
                {
                    ret = false;
                    errors.Append("La fecha del campo [" + docNode.FieldInfo.Nombre + "] debe estar entre las fechas: " + LimiteIni.ToShortDateString() + " y " + LimiteFin.ToShortDateString() + "\n");
                }
            }
            if (docNode.FieldInfo.TipoDato.Tag == "TIME")
            {
                DateTime Valor = (DateTime)docNode.FieldValue.Value;
                DateTime LimiteIni = JavascriptDateConverter.GetDate(Convert.ToInt64(docNode.FieldInfo.LimiteInferior));
                DateTime LimiteFin = JavascriptDateConverter.GetDate(Convert.ToInt64(docNode.FieldInfo.LimiteSuperior));
                // Subtracting the date part leaves the time of day, so the dates carried by the
                // value and the limits do not affect the TIME check.
                TimeSpan valTime = Valor.Subtract(Valor.Date);
                TimeSpan limIniTime = LimiteIni.Subtract(LimiteIni.Date);
                TimeSpan limFinTime = LimiteFin.Subtract(LimiteFin.Date);
                if (valTime.TotalMinutes < limIniTime.TotalMinutes | valTime.TotalMinutes > limFinTime.TotalMinutes)
                {
                    ret = false;
                    errors.Append("El valor del campo [" + docNode.FieldInfo.Nombre + "] debe estar entre los valores: " + LimiteIni.ToShortTimeString() + " y " + LimiteFin.ToShortTimeString() + "\n");
                }
            }
            return ret;
        }

        /// <summary>
        /// Walks the node tree and validates only simple fields whose Identity is in formFields, so
        /// fields absent from the current form are never checked. Complex nodes are not validated
        /// themselves but are always recursed into. Every applicable check runs and appends to the
        /// same builder, so one pass collects every message rather than stopping at the first.
        /// </summary>
        private void ValidateFields (List<DocumentNode> nodes, List<int> formFields, StringBuilder errors)
        {
            foreach (DocumentNode node in nodes)
            {
                if (!node.FieldInfo.ComplexType && formFields.Contains(node.FieldInfo.Identity))
                {
                    // Required applies when OcurrenciaMinima is above 0 and never to BOOLEAN
                    // fields; the pattern and length checks apply only to STRING.
                    if (node.FieldInfo.OcurrenciaMinima > 0 && node.FieldInfo.TipoDato.Tag != "BOOLEAN") RequiredValidation (node, errors);
                    if (node.FieldInfo.RegularExpression.Trim() != String.Empty && node.FieldInfo.TipoDato.Tag == "STRING") RegExValidation (node, errors);
                    if (node.FieldInfo.Longitud > 0 && node.FieldInfo.TipoDato.Tag == "STRING") LengthValidation (node, errors);
                    if (node.FieldInfo.TipoDato.Tag == "INT" | node.FieldInfo.TipoDato.Tag == "BIGINT" | node.FieldInfo.TipoDato.Tag == "DECIMAL" | node.FieldInfo.TipoDato.Tag == "DATE" | node.FieldInfo.TipoDato.Tag == "TIME" | node.FieldInfo.TipoDato.Tag == "DATETIME") RangeValidation (node, errors);
                }
                if (node.FieldInfo.ComplexType) ValidateFields (node.Children, formFields, errors);
            }
        }

        /// <summary>
        /// Validates a node-tree instance against the form of its current step: when CurrentStep
        /// has an IdFormulario above 0, only that form's field ids are checked, and any collected
        /// message throws a BusinessException listing them all. That exception is caught by the
        /// same catch and wrapped once more, so the list sits in the InnerException. Instances with
        /// no current step or form are not checked.
        /// </summary>
        [Obsolete("Utilizar ValidateInstanceJSon")]
        private void ValidateInstance(DocumentInstance instance, WorkflowStep nextStep)
        {
            try
            {
                if (instance.CurrentStep != null && instance.CurrentStep.IdFormulario > 0)
                {
                    FormularioService formSrv = new FormularioService(SessionID, Connection, Transaction);
                    List<int> formFields = formSrv.LoadFields(instance.CurrentStep.IdFormulario);
                    StringBuilder errors = new StringBuilder();
                    ValidateFields(instance.Nodes, formFields, errors);
                    if (errors.Length > 0) throw new BusinessException("El documento no aprobó el proceso de validación: \n" + errors.ToString());
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al aplicar las reglas de validación.", err);
            }
        }

        private void ValidateInstanceJson(DocumentInstance instance, WorkflowStep nextStep)
        {
            
        }

        /// <summary>
        /// Writes a node tree into XML under parent: complex nodes become child elements named by
        /// XmlTag and filled recursively, simple nodes become attributes on the parent holding
        /// GetXmlValue's text. Example: a complex Cliente with a simple Nombre produces &lt;Cliente
        /// Nombre='...'/&gt;. Errors are wrapped with the field's Identity and NamedPath, and since
        /// each level wraps again, a deep failure arrives as nested BusinessExceptions.
        /// </summary>
        private void CreateItemElements(XmlDocument content, XmlElement parent, List<DocumentNode> nodes)
        {
            foreach (DocumentNode node in nodes)
            {
                try
                {
                    if (node.FieldInfo.ComplexType)
                    {
                        XmlElement childElment = content.CreateElement(node.FieldInfo.XmlTag);
                        CreateItemElements(content, childElment, node.Children);
                        parent.AppendChild(childElment);
                    }
                    else
                    {
                        XmlAttribute xAtt = content.CreateAttribute(node.FieldInfo.XmlTag);
                        xAtt.Value = node.FieldValue.GetXmlValue(node.FieldInfo.TipoDato);
                        parent.Attributes.Append(xAtt);
                    }
                }
                catch (Exception err)
                {
                    throw new BusinessException("Error al crear el elmento xml para el nodo: " + node.FieldInfo.Identity.ToString() + " - " + node.FieldInfo.NamedPath, err);
                }
            }
        }

        /// <summary>
        /// Returns the custom IDocumentActions object for a version, or null. An object is created
        /// only when IdEnsamblado is above 0 and ClaseBusiness is not empty: the assembly named by
        /// version.Ensamblado.AssemblyName is loaded and ClaseBusiness is instantiated as a full
        /// type name. A missing type gives null; a load failure or a type that is not
        /// IDocumentActions throws, is logged and also ends as null, so callers only branch on
        /// null.
        /// </summary>
        internal IDocumentActions GetCustomActions(DocumentoInfo docInfo, VersionInfo version)
        {
            IDocumentActions ret = null;
            try
            {
                if (version.IdEnsamblado > 0 && version.ClaseBusiness != string.Empty)
                {
                    // With tracing on, the class name is logged before loading, and a null result
                    // is logged after.
                    if (Server.TraceEnabled) EventLog.WriteEntry("Clase de acciones personalizadas habilitada: " + version.ClaseBusiness, EventLogType.Information, GetType().ToString());
                    Assembly asmbly = Assembly.Load(version.Ensamblado.AssemblyName);
                    ret = (IDocumentActions)asmbly.CreateInstance(version.ClaseBusiness);
                    if (ret == null && Server.TraceEnabled) EventLog.WriteEntry("No se logró obtener uan referencia a la clase custom: " + version.ClaseBusiness, EventLogType.Information, GetType().ToString());
                }
            }
            catch (Exception err)
            {
                // Any exception is logged and swallowed here, which makes a failing assembly
                // behave like a version without a custom class.
                EventLog.LogException(err);
            }
            return ret;
        }

        /// <summary>
        /// Adds one simple field to jsonObject as a property named XmlTag whose value
        /// CampoService.CreateJsonValue builds from the XML at xmlPath. JObject.Add throws when a
        /// property of that name already exists, so two sibling fields with the same XmlTag fail
        /// here. Errors are rethrown as plain Exception carrying the field's NamedPath.
        /// </summary>
        private void SetJsonProperty (int idDocumento, int version, XmlDocument contenido, string xmlPath, CampoInfo @field, JObject jsonObject)
        {
            try
            {
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                JToken fieldValue = srv.CreateJsonValue(@field, contenido, xmlPath);
                jsonObject.Add(new JProperty(@field.XmlTag, fieldValue));
            }
            catch (Exception err)
            {
                throw new Exception("Error al establecer la propiedad del nodo: " + @field.NamedPath, err);
            }
        }

        /// <summary>
        /// Fills the object stored under rootField.XmlTag in rootObject with one property per child
        /// field, reading values from contenido below xmlPath. Callers add an empty JObject under
        /// that tag first, which is why each call site adds one just before. Simple children go
        /// through SetJsonProperty, non-collection complex children get a new empty object and a
        /// recursive call with the path extended by their tag, and collections become JSON arrays.
        /// Errors are rethrown as plain Exception naming the root field.
        /// </summary>
        private void CreateJsonObject(int idDocumento, int version, XmlDocument contenido, string xmlPath, CampoInfo rootField, JObject rootObject)
        {
            try
            {
                // The value under rootField.XmlTag must be the JObject added by the caller;
                // anything else fails the cast or the Add calls below.
                JObject jsonNode = (JObject)rootObject[rootField.XmlTag];
                rootField.Children.ForEach(field =>
                    {
                        if (field.ComplexType)
                        {
                            // Collections: the first child of the collection field describes one
                            // item, and one JSON object is built per child node of the collection
                            // element. Example: with xmlPath /Root/Pedido and two Linea children
                            // under Lineas, the items read from /Root/Pedido/Lineas/Linea[1] and
                            // [2] and get _clientID 1 and 2. With no XML, a missing or empty
                            // collection element, or an item field without children, the array
                            // stays empty.
                            if (field.Coleccion)
                            {
                                JArray jsonColeccion = new JArray();
                                if (contenido != null)
                                {
                                    CampoInfo ItemField = field.Children[0];
                                    XmlElement xmlCollection = (XmlElement)contenido.SelectSingleNode(xmlPath + "/" + field.XmlTag);
                                    if (xmlCollection != null && ItemField.Children.Count > 0 && xmlCollection.ChildNodes.Count > 0)
                                    {
                                        // The counter is 1-based because XPath positional
                                        // predicates start at 1, and it doubles as each item's
                                        // _clientID.
                                        for (int item = 1; item <= xmlCollection.ChildNodes.Count; item++)
                                        {
                                            JObject jsonItem = new JObject();
                                            jsonItem.Add(new JProperty("_clientID", item));
                                            ItemField.Children.ForEach(colItemField =>
                                                {
                                                    // The path uses the item field's tag with the
                                                    // 1-based position, and simple item fields read
                                                    // their values relative to it.
                                                    string path = xmlPath + "/" + field.XmlTag + "/" + ItemField.XmlTag + "[" + item.ToString() + "]";
                                                    if (colItemField.ComplexType)
                                                    {
                                                        jsonItem.Add(new JProperty(colItemField.XmlTag, new JObject()));
                                                        CreateJsonObject(idDocumento, version, contenido, path, colItemField, jsonItem);
                                                    }
                                                    else SetJsonProperty(idDocumento, version, contenido, path, colItemField, jsonItem);
                                                }
                                            );
                                            jsonColeccion.Add(jsonItem);
                                        }
                                    }
                                }
                                jsonNode.Add(new JProperty(field.XmlTag, jsonColeccion));
                            }
                            else
                            {
                                // The empty object is added before recursing so the call below can
                                // find it by this field's XmlTag in jsonNode.
                                jsonNode.Add(new JProperty(field.XmlTag, new JObject()));
                                CreateJsonObject(idDocumento, version, contenido, xmlPath + "/" + field.XmlTag, field, jsonNode);
                            }
                        }
                        else
                        {
                            SetJsonProperty(idDocumento, version, contenido, xmlPath, field, jsonNode);
                        }
                    }
                );
            }
            catch (Exception err)
            {
                throw new Exception("Error al crear el objeto Json para el nodo: " + rootField.NamedPath, err);
            }
        }

        /// <summary>
        /// Builds the root JSON object: one property per top-level field, each started as an empty
        /// object and filled by the recursive overload from the XML path /Root/ plus the field's
        /// XmlPath.
        /// </summary>
        private JObject CreateJsonObject(int idDocumento, int version, XmlDocument contenido, List<CampoInfo> fields)
        {
            CampoService srv = new CampoService(SessionID, Connection, Transaction);
            JObject Root = new JObject();
            fields.ForEach(field =>
                {
                    Root.Add(new JProperty(field.XmlTag, new JObject()));
                    CreateJsonObject(idDocumento, version, contenido, "/Root/" + field.XmlPath, field, Root);
                }
            );
            return Root;
        }

        /// <summary>
        /// Public form with no XML: collections come out as empty arrays and simple values are
        /// whatever CreateJsonValue gives for a null document, which yields the blank content of a
        /// new instance.
        /// </summary>
        public JObject CreateJsonObject(int idDocumento, int version, List<CampoInfo> fields)
        {
            return CreateJsonObject(idDocumento, version, null, fields);
        }

        /// <summary>
        /// Builds the node tree for a new node-based instance: simple fields get a fresh typed
        /// value from CreateFieldValue, complex non-collection fields recurse, and collections are
        /// added with no item nodes. Field details come from GetDetailFromCache, with one
        /// LoadChildren query per level.
        /// </summary>
        private List<DocumentNode> LoadNewInstanceFields(int idDocumento, int version, int idPadre)
        {
            List<DocumentNode> ret = new List<DocumentNode>();
            CampoService srv = new CampoService(SessionID, Connection, Transaction);
            DataTable tablaCampos = srv.LoadChildren(idDocumento, version, idPadre);
            foreach (DataRow rowCampo in tablaCampos.Rows)
            {
                DocumentNode node = new DocumentNode();
                CampoInfo campoInfo = srv.GetDetailFromCache((int)rowCampo["Identity"]);
                node.FieldInfo = campoInfo;
                if (!campoInfo.ComplexType) node.FieldValue = srv.CreateFieldValue(campoInfo.TipoDato);
                else
                {
                    if (!campoInfo.Coleccion)
                        node.Children = LoadNewInstanceFields(idDocumento, version, (int)rowCampo["Identity"]);
                }
                ret.Add(node);
            }
            return ret;
        }

        /// <summary>
        /// Creates a blank node-based instance in memory: nodes from LoadNewInstanceFields, XML
        /// content from CreateContent, status BORRADOR with IdStatus 1 and an empty WorkflowStep.
        /// When a custom class exists, its Constructor receives the XML after it is built. Nothing
        /// is written to the database.
        /// </summary>
        [Obsolete ("Utilizar crear 'CreateInstanceJson'")]
        public DocumentInstance CreateInstance(int idDocumento, int version)
        {
            DocumentInstance ret = new DocumentInstance();
            try
            {
                DocumentoInfo documento = GetDetailFromCache(idDocumento);
                VersionInfo ver = LoadVersion(documento.Identity, version);
                IDocumentActions customActions = GetCustomActions(documento, ver);
                ret.IdDocumento = idDocumento;
                ret.TipoDocumento = documento.Nombre;
                ret.Version = version;
                ret.Nodes = LoadNewInstanceFields(idDocumento, version, 0);
                ret.Contenido = ret.CreateContent();
                ret.Status = "BORRADOR";
                ret.IdStatus = 1;
                ret.CurrentStep = new WorkflowStep();
                if (customActions != null)
                {
                    customActions.Constructor(Session, documento, version, ret.Contenido, Connection);
                    // Rebuilding Nodes from Contenido carries any XML changes made by Constructor
                    // back into the node tree.
                    ret.Nodes = CreateNodes(idDocumento, version, ret.Contenido);
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear una nueva instancia del documento.", err);
            }
            return ret;
        }

        /// <summary>
        /// Returns the blank JSON content for a version from its top-level field definitions.
        /// BusinessExceptions pass through without another wrapper; any other exception is wrapped.
        /// </summary>
        public JObject CreateContenidoJson(int idDocumento, int version)
        {
            try
            {
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                List<CampoInfo> fields = srv.LoadVersionFields(idDocumento, version, 0);
                return CreateJsonObject(idDocumento, version, fields);
            }
            catch (BusinessException busErr)
            {
                throw busErr;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crea el contenido json", err);
            }
        }

        /// <summary>
        /// Writes the blank XML document from CreateXMLDocument to a string through an
        /// XmlTextWriter over a StringWriter. The catch blocks follow the same pass-through rule as
        /// CreateContenidoJson.
        /// </summary>
        public string CreateXMLDocumentString(int idDocumento, int version)
        {
            try
            {
                XmlDocument xDoc = CreateXMLDocument(idDocumento, version);
                string ret = string.Empty;
                using (System.IO.StringWriter str = new System.IO.StringWriter())
                {
                    using (XmlTextWriter xtr = new XmlTextWriter(str))
                    {
                        xDoc.WriteTo(xtr);
                        ret = str.ToString();
                    }
                }
                return ret;
            }
            catch (BusinessException busErr)
            {
                throw busErr;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crea el contenido json", err);
            }
        }

        /// <summary>
        /// Derives the blank XML from the blank JSON: the skeleton from CreateJsonObject is set on
        /// a temporary DocumentInstance and converted by its CreateXMLDocument, the same
        /// JSON-to-XML step used when instances are saved.
        /// </summary>
        public XmlDocument CreateXMLDocument(int idDocumento, int version)
        {
            try
            {
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                List<CampoInfo> fields = srv.LoadVersionFields(idDocumento, version, 0);
                DocumentInstance doc = new DocumentInstance();
                doc.ContenidoJson = CreateJsonObject(idDocumento, version, fields);
                return doc.CreateXMLDocument(fields);
            }
            catch (BusinessException busErr)
            {
                throw busErr;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crea el contenido json", err);
            }
        }

        /// <summary>
        /// Creates a blank JSON-based instance in memory: JSON skeleton, XML derived from it,
        /// status BORRADOR with IdStatus 1, and CurrentStep set to the workflow step marked
        /// IsStart, or null when List.Find finds none. A custom Constructor receives the XML, and
        /// ContenidoJson is then rebuilt from that XML so the class's edits reach the JSON the
        /// client works with. No row is stored until SaveInstanceJson.
        /// </summary>
        public DocumentInstance CreateInstanceJson(int idDocumento, int version)
        {
            DocumentInstance ret = new DocumentInstance();
            try
            {
                DocumentoInfo documento = GetDetailFromCache(idDocumento);
                VersionInfo ver = LoadVersion(documento.Identity, version);
                IDocumentActions customActions = GetCustomActions(documento, ver);
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                List<CampoInfo> fields = srv.LoadVersionFields(idDocumento, version, 0);
                ret.IdDocumento = idDocumento;
                ret.TipoDocumento = documento.Nombre;
                ret.Version = version;
                ret.ContenidoJson = CreateJsonObject(idDocumento, version, fields);
                // ContenidoJson is assigned first because CreateXMLDocument converts from it, as
                // in the CreateXMLDocument method above.
                ret.Contenido = ret.CreateXMLDocument(fields);
                ret.Status = "BORRADOR";
                ret.IdStatus = 1;
                WorkflowService wfSrv = new WorkflowService(SessionID, Connection, Transaction);
                List<WorkflowStep> steps = wfSrv.LoadWorkflow(ret.IdDocumento, ret.Version);
                ret.CurrentStep = steps.Find(step => step.IsStart);
                if (customActions != null)
                {
                    customActions.Constructor(Session, documento, version, ret.Contenido, Connection);
                    ret.ContenidoJson = CreateJsonObject(idDocumento, version, ret.Contenido, fields);
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear una nueva instancia del documento.", err);
            }
            return ret;
        }

        /// <summary>
        /// Returns a blank JSON object for one new collection item. The first field
        /// LoadVersionFields returns for idCollectionField has to be complex and not a collection;
        /// otherwise the thrown BusinessException is wrapped again by the catch. Properties are
        /// built with no XML and empty paths, and a custom class may then fill the object in place
        /// through CreatingCollectionItem. Unlike items rebuilt from XML, no _clientID is added
        /// here.
        /// </summary>
        public JObject CreateCollectionItem(int idDocumento, int version, int idCollectionField)
        {
            CampoService campSrv = new CampoService(SessionID, Connection, Transaction);
            JObject JsonObject = new JObject();
            try
            {
                List<CampoInfo> collections = campSrv.LoadVersionFields(idDocumento, version, idCollectionField);
                // An empty result makes this index throw, which ends in the wrapping
                // BusinessException.
                CampoInfo InfoField = collections[0];
                if (InfoField.ComplexType && !InfoField.Coleccion)
                {
                    InfoField.Children.ForEach(field =>
                        {
                            if (field.ComplexType)
                            {
                                JsonObject.Add(new JProperty(field.XmlTag, new JObject()));
                                CreateJsonObject(idDocumento, version, null, string.Empty, field, JsonObject);
                            }
                            else SetJsonProperty(idDocumento, version, null, string.Empty, field, JsonObject);
                        }
                    );
                    // The version and custom class are looked up only after the properties exist,
                    // so the hook sees the complete blank item.
                    DocumentoInfo documento = GetDetailFromCache(idDocumento);
                    VersionInfo ver = LoadVersion(documento.Identity, version);
                    IDocumentActions customActions = GetCustomActions(documento, ver);
                    if (customActions != null)
                    {
                        customActions.CreatingCollectionItem(Session, idDocumento, version, idCollectionField, JsonObject, null, Connection, Transaction);
                    }
                }
                else
                {
                    throw new BusinessException("Se debe especificar un campo hijo inmediato de una colección y éste debe ser un campo complejo.");
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear una instancia de elemento de colección: " + idCollectionField.ToString(), err);
            }
            return JsonObject;
        }

        /// <summary>
        /// Lets the custom class adjust a collection item the client is editing; the same JObject
        /// is returned, changed in place by UpdatingCollectionItem or untouched when the version
        /// has no custom class.
        /// </summary>
        public JObject UpdatingCollectionItem(Guid sessionID, int idDocumento, int version, int idItemField, JObject collectionItem)
        {
            CampoService campSrv = new CampoService(SessionID, Connection, Transaction);
            try
            {
                DocumentoInfo documento = GetDetailFromCache(idDocumento);
                VersionInfo ver = LoadVersion(documento.Identity, version);
                IDocumentActions customActions = GetCustomActions(documento, ver);
                if (customActions != null)
                {
                    customActions.UpdatingCollectionItem(Session, idDocumento, version, idItemField, collectionItem, null, Connection, Transaction);
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear la instancia del elemento de colección.", err);
            }
            return collectionItem;
        }

        /// <summary>
        /// Node-tree counterpart of DeserializeFields for instance data: here FieldValue is
        /// required on every element and a value is built even for complex fields. Each element's
        /// failure is wrapped with that element's JSON text, and because the recursion repeats
        /// this, a deep error carries one wrapper per level.
        /// </summary>
        private List<DocumentNode> DeserializeNodes(JArray jsonArray)
        {
            List<DocumentNode> ret = new List<DocumentNode>();
            foreach (JToken jsonNode in jsonArray)
            {
                try
                {
                    DocumentNode node = new DocumentNode();
                    JObject jNode = JObject.Parse(jsonNode.ToString());
                    CampoService srv = new CampoService(SessionID, Connection, Transaction);
                    //Infomración de campo
                    string jInfo = jNode["FieldInfo"].ToString();
                    //Información del valor
                    string jValue = jNode["FieldValue"].ToString();
                    node.FieldInfo = srv.Create(jInfo);
                    node.FieldValue = srv.CreateFieldValue(node.FieldInfo.TipoDato, jValue);
                    //Hijos
                    string jChildren = jNode["Children"].ToString();
                    JArray children = JArray.Parse(jChildren);
                    node.Children = DeserializeNodes(children);
                    ret.Add(node);
                }
                catch (Exception err)
                {
                    throw new BusinessException("Error al deserializar el nodo: " + jsonNode.ToString(), err);
                }
            }
            return ret;
        }

        /// <summary>
        /// Parses the Nodes text of an instance as a JSON array before building the tree; any
        /// failure gets one more wrapper.
        /// </summary>
        private List<DocumentNode> DeserializeNodes(string json)
        {
            try
            {
                JArray jsonArray = JArray.Parse(json);
                List<DocumentNode> ret = DeserializeNodes(jsonArray);
                return ret;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al deserializar la estructura de nodos.", err);
            }
        }

        /// <summary>
        /// Rebuilds a node-based DocumentInstance from its JSON form. Fecha and LastUpdate arrive
        /// as Int64 and go through JavascriptDateConverter with this session's id, Latitud,
        /// Longitud and Altitud are read as float, and CurrentStep is deserialized only when
        /// IdWorkflowStep is above 0. Every key read must exist; a missing one fails its conversion
        /// and the whole call ends in the wrapping BusinessException.
        /// </summary>
        public DocumentInstance CreateInstance(string json)
        {
            DocumentInstance ret = new DocumentInstance();
            try
            {
                JObject jInstance = JObject.Parse(json);
                // ID must be text that Guid.Parse accepts.
                ret.ID = Guid.Parse(jInstance["ID"].ToString());
                ret.IdDocumento = (int)jInstance["IdDocumento"];
                ret.Version = (int)jInstance["Version"];
                ret.Fecha = JavascriptDateConverter.GetDate((Int64)jInstance["Fecha"], SessionID);
                ret.Folio = jInstance["Folio"].ToString();
                ret.Referencia = jInstance["Referencia"].ToString();
                ret.Latitud = (float)jInstance["Latitud"];
                ret.Longitud = (float)jInstance["Longitud"];
                ret.Altitud = (float)jInstance["Altitud"];
                ret.Posicion = jInstance["Posicion"].ToString();
                ret.IdWorkflowStep = (int)jInstance["IdWorkflowStep"];
                if (ret.IdWorkflowStep > 0) ret.CurrentStep = JsonConvert.DeserializeObject<WorkflowStep>(jInstance["CurrentStep"].ToString());
                ret.IdStatus = (int)jInstance["IdStatus"];
                ret.IdEmpresa = (int)jInstance["IdEmpresa"];
                ret.IdSucursal = (int)jInstance["IdSucursal"];
                ret.LastUpdate = JavascriptDateConverter.GetDate((Int64)jInstance["LastUpdate"], SessionID);
                ret.UserUpdate = (int)jInstance["UserUpdate"];
                ret.PCUpdate = jInstance["PCUpdate"].ToString();
                ret.Nodes = DeserializeNodes(jInstance["Nodes"].ToString());
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear una instancia de documento a través de su representacipon JSON.", err);
            }
            return ret;
        }

        /// <summary>
        /// Stores new uploaded files found in the JSON content, writes their stored IDs back into
        /// it, and returns true when at least one was saved so the caller rebuilds the XML. FILE
        /// and IMAGE fields are found with SelectToken on GetMemberPath(); a file that IsNew gets
        /// the owner bpm-document- plus the field's Identity, is saved through FileService, and has
        /// its _id replaced. Non-collection complex fields recurse with the same JSON root; for
        /// collections each array item becomes the root for the item field's children. Example: a
        /// new file in field 42 is owned by bpm-document-42.
        /// </summary>
        private bool SaveFiles(List<CampoInfo> nodes, JObject jsonContent)
        {
            bool hasNewFiles = false;
            nodes.ForEach(campo =>
                {
                    if (!campo.ComplexType && (campo.TipoDato.Tag == "FILE" || campo.TipoDato.Tag == "IMAGE"))
                    {
                        JToken fileNode = jsonContent.SelectToken(campo.GetMemberPath());
                        // A field missing from the JSON is skipped rather than treated as an
                        // error.
                        if (fileNode != null)
                        {
                            Miratix.Kernel.Business.FileInfo fileInfo = fileNode.ToObject<Miratix.Kernel.Business.FileInfo>();
                            if (fileInfo.IsNew())
                            {
                                fileInfo.Owner = "bpm-document-" + campo.Identity.ToString();
                                FileService fSrv = new FileService(SessionID, Connection, Transaction);
                                fileInfo = fSrv.Save(fileInfo);
                                // Writing _id back into the JSON node lets the next XML build
                                // carry the stored file's ID.
                                fileNode["_id"] = fileInfo.ID;
                                hasNewFiles = true;
                            }
                        }
                    }
                    else if (campo.ComplexType && !campo.Coleccion)
                    {
                        // hasNewFiles is only ever set to true, so one new file anywhere in the
                        // tree makes the whole result true.
                        if (SaveFiles(campo.Children, jsonContent)) hasNewFiles = true;
                    }
                    else if (campo.ComplexType && campo.Coleccion)
                    {
                        CampoInfo ItemField = campo.Children[0];
                        // Collections are located with MemberPath, while single file fields above
                        // use GetMemberPath().
                        JArray jsonArray = (JArray)jsonContent.SelectToken(campo.MemberPath);
                        foreach (JObject item in jsonArray)
                        {
                            if (SaveFiles(ItemField.Children, item)) hasNewFiles = true;
                        }
                    }
                }
            );
            return hasNewFiles;
        }

        /// <summary>
        /// Node-tree counterpart: each FileValue whose File IsNew is saved with the owner
        /// bpm-document- plus the field's Identity, and every file node, new or not, then has Value
        /// set to its File.ID so the XML content carries the ID. Complex nodes recurse into their
        /// children.
        /// </summary>
        private void SaveFiles (List<DocumentNode> nodes)
        {
            foreach (DocumentNode node in nodes)
            {
                if (node.FieldValue is FileValue)
                {
                    FileValue fileValue = (FileValue)node.FieldValue;
                    if (fileValue.File.IsNew())
                    {
                        fileValue.File.Owner = "bpm-document-" + node.FieldInfo.Identity.ToString();
                        FileService fSrv = new FileService(SessionID, Connection, Transaction);
                        fileValue.File = fSrv.Save(fileValue.File);
                    }
                    fileValue.Value = fileValue.File.ID;
                }
                if (node.FieldInfo.ComplexType) SaveFiles(node.Children);
            }
        }

        /// <summary>
        /// Records, through the ApplyStep procedure, that the instance with this folio entered the
        /// step, by folio, step ID and user. It does not change the instance object, so callers set
        /// CurrentStep and IdWorkflowStep themselves afterwards.
        /// </summary>
        public void ApplyStep(DocumentInstance instance, WorkflowStep step, int idUsuario)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Bpm", "ApplyStep", Connection, Transaction);
                sp.Parameters.Add("@Folio", DbType.String).Value = instance.Folio;
                sp.Parameters.Add("@IdWorkflowStep", DbType.Int32).Value = step.ID;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = idUsuario;
                sp.Execute();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al aplicar el paso: " + step.Tag, err);
            }
        }

        private string UpdateInstance (DocumentInstance instance)
        {
            StoredProcedure sp = new StoredProcedure("Bpm", "AlmacenUPD", Connection, Transaction);
            sp.Parameters.Add("@IdAlmacen", DbType.Guid).Value = instance.ID;
            sp.Parameters.Add("@IdDocumento", DbType.Int32).Value = instance.IdDocumento;
            sp.Parameters.Add("@Version", DbType.Int32).Value = instance.Version;
            sp.Parameters.Add("@Folio", DbType.String, ParameterDirection.InputOutput).Value = instance.Folio;
            // A variable-length output parameter needs a Size for the returned text; 32 characters
            // are reserved for the folio.
            sp.Parameters["@Folio"].Size = 32;
            sp.Parameters.Add("@Contenido", DbType.String).Value = instance.GetContentXml();
            sp.Parameters.Add("@Referencia", DbType.String).Value = instance.Referencia;
            sp.Parameters.Add("@Latitud", DbType.Double).Value = instance.Latitud;
            sp.Parameters.Add("@Longitud", DbType.Double).Value = instance.Longitud;
            sp.Parameters.Add("@Altitud", DbType.Double).Value = instance.Altitud;
            sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = instance.IdSucursal;
            sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = instance.IdEmpresa;
            sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = Session.User.Identity;
            sp.Parameters.Add("@PCUpdate", DbType.String).Value = Session.WorkStation;
            sp.Execute();
            string folio = sp.Parameters["@Folio"].Value.ToString();
            return folio;
        }

        /// <summary>
        /// Moves a stored instance onto the workflow step marked IsStart: the custom
        /// ApplyingNextStep hook runs first with that step, then the step is set on the instance,
        /// recorded with ApplyStep and its ID copied to IdWorkflowStep. A workflow with no IsStart
        /// step leaves the step null and makes the ApplyStep call fail.
        /// </summary>
        public void SetInitialStep(DocumentInstance instance)
        {
            DocumentoInfo documento = GetDetailFromCache(instance.IdDocumento);
            VersionInfo ver = LoadVersion(documento.Identity, instance.Version);
            IDocumentActions customActions = GetCustomActions(documento, ver);
            WorkflowService wfSrv = new WorkflowService(SessionID, Connection, Transaction);
            List<WorkflowStep> steps = wfSrv.LoadWorkflow(instance.IdDocumento, instance.Version);
            WorkflowStep nextStep = steps.Find(step => step.IsStart);
            if (customActions != null) customActions.ApplyingNextStep(Session, documento, instance, instance.Contenido, nextStep, null, Connection, Transaction);
            instance.CurrentStep = nextStep;
            ApplyStep(instance, instance.CurrentStep, Session.User.Identity);
            instance.IdWorkflowStep = instance.CurrentStep.ID;
        }

        /// <summary>
        /// Stores the instance, then reloads it by the returned folio so the caller gets the stored
        /// state, including a newly assigned folio. When isPartial is set and the incoming instance
        /// had IdWorkflowStep 0, the reloaded instance is placed on the start step; an instance
        /// already on a step keeps it. Errors are wrapped once.
        /// </summary>
        private DocumentInstance SaveInstanceData(DocumentInstance instance, List<CampoInfo> nodes, bool isPartial)
        {
            DocumentInstance ret = null;
            try
            {
                string folio = UpdateInstance(instance);
                ret = LoadInstanceJson(folio);
                if (isPartial && instance.IdWorkflowStep == 0)
                {
                    SetInitialStep(ret);
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al guardar el documento en la base de datos.", err);
            }
            return ret;
        }

        /// <summary>
        /// Saves a JSON-based instance as a draft. XML is built from ContenidoJson, then the custom
        /// class sees it through Creating when Folio is the empty string or UpdatingDraft
        /// otherwise, so a null Folio takes the UpdatingDraft path. New files are stored next and,
        /// if any, the XML is rebuilt from the JSON so it holds their IDs; the row is then written
        /// and the start step applied when the instance had none. Exceptions are rethrown without a
        /// wrapper.
        /// </summary>
        public DocumentInstance SaveInstanceJson(DocumentInstance instance)
        {
            DocumentInstance ret = new DocumentInstance();
            try
            {
                DocumentoInfo documento = GetDetailFromCache(instance.IdDocumento);
                VersionInfo ver = LoadVersion(documento.Identity, instance.Version);
                IDocumentActions customActions = GetCustomActions(documento, ver);
                
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                List<CampoInfo> fields = srv.LoadVersionFields(instance.IdDocumento, instance.Version, 0);
                instance.Contenido = instance.CreateXMLDocument(fields);
                if (instance.Folio == string.Empty)
                {
                    if (customActions != null) customActions.Creating(Session, documento, instance, instance.Contenido, null, Connection, Transaction);
                }
                else
                {
                    if (customActions != null) customActions.UpdatingDraft(Session, documento, instance, instance.Contenido, Connection, Transaction);
                }
                // Files are saved after the hooks, so a custom class sees file entries still
                // marked as new.
                bool hasFiles = SaveFiles(fields, instance.ContenidoJson);
                if (hasFiles) instance.Contenido = instance.CreateXMLDocument(fields);
                ret = SaveInstanceData(instance, fields, true);
            }
            catch (Exception err)
            {
                throw err;
            }
            return ret;
        }

        /// <summary>
        /// Runs a custom action by tag against a stored instance and returns the text the custom
        /// class returns. The instance is loaded by folio before the custom class is checked, so an
        /// unknown folio fails first; a version with no custom class throws, and both cases end
        /// wrapped in the generic message.
        /// </summary>
        public string ExecuteUnboundAction (int idDocumento, int version, string actionTag, string folio)
        {
            string ret = string.Empty;
            try
            {
                DocumentoInfo documento = GetDetailFromCache(idDocumento);
                VersionInfo ver = LoadVersion(documento.Identity, version);
                IDocumentActions customActions = GetCustomActions(documento, ver);
                DocumentInstance instance = LoadInstanceJson(folio);
                if (customActions != null)
                {
                    ret = customActions.ExecuteUnboundAction(Session, idDocumento, version, folio, actionTag, instance, Connection, Transaction);
                }
                else
                {
                    throw new BusinessException("No se encontró un ensamblado asignado al documento: " + documento.Nombre + " - v" + version.ToString());
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al ejecutar la acción en el documento.", err);
            }
            return ret;
        }

        /// <summary>
        /// Resolves a step tag to its ID within the instance's workflow and delegates to the ID
        /// overload. Tags are matched exactly and the first match wins; an unknown tag leaves step
        /// null and reading its ID throws before anything is saved.
        /// </summary>
        public DocumentInstance NextStep(DocumentInstance instance, string nextStepTag)
        {
            WorkflowService wfSrv = new WorkflowService(SessionID, Connection, Transaction);
            List<WorkflowStep> steps = wfSrv.LoadWorkflow(instance.IdDocumento, instance.Version);
            WorkflowStep step = steps.Find(s => s.Tag == nextStepTag);
            return NextStep(instance, step.ID);
        }

        /// <summary>
        /// Advances a JSON-based instance to the given step. The order matters: new files are saved
        /// into ContenidoJson first so the XML built from it holds their IDs, the custom class then
        /// sees that XML through ApplyingNextStep, the row is stored and reloaded without the
        /// start-step rule, and only then is the step recorded and set on the returned instance.
        /// Errors come back as plain Exception, not BusinessException.
        /// </summary>
        public DocumentInstance NextStep(DocumentInstance instance, int idNextStep)
        {
            try
            {
                DocumentoInfo documento = GetDetailFromCache(instance.IdDocumento);
                VersionInfo ver = LoadVersion(documento.Identity, instance.Version);
                // With tracing on, the whole instance JSON is written to the event log before any
                // change.
                if (Server.TraceEnabled) EventLog.WriteEntry("Avanzando workflow del documento: \n " + instance.GetJSON(), EventLogType.Information, GetType().ToString());
                IDocumentActions customActions = GetCustomActions(documento, ver);
                WorkflowService wfSrv = new WorkflowService(SessionID, Connection, Transaction);
                WorkflowStep nextStep = wfSrv.GetWorkflowStep(instance.IdDocumento, instance.Version, idNextStep);
                ValidateInstanceJson(instance, nextStep);
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                List<CampoInfo> fields = srv.LoadVersionFields(instance.IdDocumento, instance.Version, 0);
                SaveFiles(fields, instance.ContenidoJson);
                instance.Contenido = instance.CreateXMLDocument(fields);
                if (customActions != null) customActions.ApplyingNextStep(Session, documento, instance, instance.Contenido, nextStep, null, Connection, Transaction);
                // isPartial false skips the start-step rule, since the target step is applied
                // explicitly below.
                DocumentInstance savedInstance = SaveInstanceData(instance, fields, false);
                ApplyStep(savedInstance, nextStep, Session.User.Identity);
                // CurrentStep and IdWorkflowStep are set by hand because the instance was reloaded
                // before ApplyStep ran.
                savedInstance.CurrentStep = nextStep;
                savedInstance.IdWorkflowStep = nextStep.ID;
                return savedInstance;
            }
            catch (Exception err)
            {
                throw new Exception("Error al pasar al nuevo paso.", err);
            }
        }

        /// <summary>
        /// Moves an instance back one step: the custom class is told through ApplyingPreviousStep
        /// with the current step, the ReturnStep procedure changes the stored step for the folio
        /// and user, and the instance is reloaded. This method does not store the content, so only
        /// what the procedure changes is kept. A UniqueKeyException keeps its own message in the
        /// wrapper; any other error gets the generic one.
        /// </summary>
        public DocumentInstance PreviousStep(DocumentInstance instance)
        {
            try
            {
                DocumentoInfo documento = GetDetailFromCache(instance.IdDocumento);
                VersionInfo ver = LoadVersion(documento.Identity, instance.Version);
                if (Server.TraceEnabled) EventLog.WriteEntry("Avanzando workflow del documento: \n " + instance.GetJSON(), EventLogType.Information, GetType().ToString());
                IDocumentActions customActions = GetCustomActions(documento, ver);
                if (customActions != null) customActions.ApplyingPreviousStep(Session, documento, instance, instance.Contenido, instance.CurrentStep, null, Connection, Transaction);
                StoredProcedure sp = new StoredProcedure("Bpm", "ReturnStep", Connection, Transaction);
                sp.Parameters.Add("@Folio", DbType.String).Value = instance.Folio;
                sp.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                sp.Execute();
                // Reloading returns the stored state after the procedure ran.
                DocumentInstance savedInstance = LoadInstanceJson(instance.Folio);
                return savedInstance;
            }
            catch (Data.UniqueKeyException keyErr)
            {
                throw new BusinessException(keyErr.Message, keyErr);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al regresar al paso anterior.", err);
            }
        }

        /// <summary>
        /// Node-tree save that can also advance a step. After validation against the current form
        /// and storing new files, XML is built from Nodes and the custom class is called: Creating
        /// for an empty folio, UpdatingDraft when idNextStep is 0, ApplyingNextStep otherwise. The
        /// row is then stored, reloaded with LoadInstance, and ApplyStep runs only for a step above
        /// 0; the returned instance's CurrentStep is the one read before that step was applied.
        /// </summary>
        [Obsolete ("Utilizar 'NextStep")]
        public DocumentInstance SaveInstance(DocumentInstance instance, int idNextStep)
        {
            DocumentInstance ret = new DocumentInstance();
            string folio = string.Empty;
            try
            {
                DocumentoInfo documento = GetDetailFromCache(instance.IdDocumento);
                VersionInfo ver = LoadVersion(documento.Identity, instance.Version);
                if (Server.TraceEnabled) EventLog.WriteEntry("Actualizando información del documento: \n " + instance.GetJSON(), EventLogType.Information, GetType().ToString());
                IDocumentActions customActions = GetCustomActions(documento, ver);
                WorkflowService wfSrv = new WorkflowService(SessionID, Connection, Transaction);
                WorkflowStep nextStep = wfSrv.GetWorkflowStep(instance.IdDocumento, instance.Version, idNextStep);
                // Validation uses the instance's current step and form, read from the instance
                // before anything is stored.
                ValidateInstance(instance, nextStep);
                SaveFiles(instance.Nodes);
                instance.Contenido = instance.CreateContent();
                if (instance.Folio == string.Empty)
                {
                    if (customActions != null) customActions.Creating(Session, documento, instance, instance.Contenido, nextStep, Connection, Transaction);
                }
                else
                {
                    if (idNextStep == 0)
                    {
                        if (customActions != null) customActions.UpdatingDraft(Session, documento, instance, instance.Contenido, Connection, Transaction); 
                    }
                    else
                    {
                        if (customActions != null) customActions.ApplyingNextStep(Session, documento, instance, instance.Contenido, nextStep, null, Connection, Transaction); 
                    }
                }
                folio = UpdateInstance(instance);
                ret = LoadInstance(folio);
                if (idNextStep > 0) ApplyStep(ret, nextStep, Session.User.Identity);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al guardar el documento en la base de datos.", err);
            }
            return ret;
        }

        public void ReturnStep(string folio)
        { 
        }

        /// <summary>
        /// Builds the SQL text for listing stored instances in a date range: fixed instance and
        /// workflow columns, one column per list column of the document's active version, and an
        /// Estatus text for IdStatus 0, 1 and 2, with NULL for any other value since the CASE has
        /// no ELSE. Each list column reads the first match of /Root/ plus XmlPath from the XML
        /// Contenido as varchar(256), named after FieldName; single quotes in the path and ] in the
        /// name are doubled.
        /// </summary>
        private string CreateDocumentQuery (DocumentoInfo documento)
        { 
            StringBuilder sb = new StringBuilder();
            VersionInfo ver;
            try
            {
                // The list columns come from the active version, and the same paths are applied to
                // every row the query returns, whatever version each row was stored under.
                ver = LoadActiveVersion(documento.Identity);
                sb.Append("SELECT A.IdAlmacen AS ID, A.Folio, A.IdDocumento, A.[Version], D.Nombre AS TipoDocumento, A.Fecha, A.Hora, A.Referencia, ");
                sb.Append("A.IdWorkflowStep, A.IdStatus, W.StatusText AS WorkflowStep, W.Tag, W.IdFormulario, \n");
                ver.Columns.ForEach(col =>
                    {
                        // Example: XmlPath Cliente/@Nombre and FieldName Cliente yield
                        // Contenido.value('(/Root/Cliente/@Nombre)[1]', 'varchar(256)') AS
                        // [Cliente].
                        string xmlPath = (col.XmlPath ?? string.Empty).Replace("'", "''");
                        string fieldName = (col.FieldName ?? string.Empty).Replace("]", "]]");
                        // Each column line ends in a comma, which stays valid because the CASE
                        // expression always follows the last one.
                        sb.Append("\t Contenido.value('(/Root/" + xmlPath + ")[1]', 'varchar(256)') AS [" + fieldName + "], \n");
                    }
                );
                sb.Append("\t CASE A.IdStatus \n");
                sb.Append("\t\t WHEN 0 THEN 'CANCELADO' \n");
                sb.Append("\t\t WHEN 1 THEN 'BORRADOR' \n");
                sb.Append("\t\t WHEN 2 THEN 'ACTIVO' \n");
                sb.Append("\t END AS Estatus \n");
                sb.Append("FROM Bpm.Almacen A JOIN Bpm.Documentos D \n");
                sb.Append("ON A.IdDocumento=D.IdDocumento \n");
                sb.Append("LEFT JOIN Bpm.Workflow W \n");
                // The workflow join is a LEFT JOIN, so instances whose step has no Workflow row
                // still appear, with null step columns.
                sb.Append("ON A.IdWorkflowStep=W.IdWorkflow AND A.IdDocumento=W.IdDocumento AND A.[Version]=W.[Version] \n");
                sb.Append("WHERE A.Fecha between @FechaIni AND @FechaFin \n");
                // Dates are filtered with BETWEEN, inclusive at both ends, and an @IdDocumento of
                // 0 lifts the document filter.
                sb.Append("AND (A.IdDocumento=@IdDocumento OR @IdDocumento=0) \n");
                
            }
            catch (Exception err)
            {
                throw new Exception("Error al generar la consulta de documentos:" + documento.Nombre + "." + documento.Version.ToString(), err);
            }
            string query = sb.ToString();
            return query;
        }

        /// <summary>
        /// Runs the query from CreateDocumentQuery with the period and document bound as
        /// parameters; the column set follows the active version of idDocumento, which is read
        /// first.
        /// </summary>
        public DataTable LoadListByPeriodo(DateTime fechaInicial, DateTime fechaFinal, int idDocumento)
        {
            DataTable ret = null;
            try
            {
                DocumentoInfo documento = GetDetailFromCache(idDocumento);
                string query = CreateDocumentQuery(documento);
                SentenceSQL sp = new SentenceSQL(query, Connection, Transaction);
                sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaInicial;
                sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFinal;
                sp.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                ret = sp.GetTable();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de documentos del período.", err);
            }
            return ret;
        }

        /// <summary>
        /// Returns fxDocumentosAsigandos for the period, document and assigned user as a plain
        /// DataTable.
        /// </summary>
        public DataTable LoadListAsignados(DateTime fechaInicial, DateTime fechaFinal, int idDocumento, int idUsuarioAsignado)
        {
            DataTable ret = null;
            try
            {
                FunctionSQL sp = new FunctionSQL("Bpm", "fxDocumentosAsigandos", Connection, Transaction);
                sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaInicial;
                sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFinal;
                sp.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                sp.Parameters.Add("@IdUsuarioAsignado", DbType.Int32).Value = idUsuarioAsignado;
                ret = sp.GetTable();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de documentos asignados al usuario.", err);
            }
            return ret;
        }

        /// <summary>
        /// Builds one item node per child node of the collection element found at /Root/ plus
        /// XmlPath, all sharing the collection's first child field as FieldInfo, with values read
        /// from the item tag at each position under xmlPath. A missing collection element, a
        /// collection field without children or an empty element gives an empty list.
        /// </summary>
        private List<DocumentNode> CreateCollectionNodes(int idDocumento, int version, CampoInfo collectionField, string xmlPath, XmlDocument contenido)
        {
            List<DocumentNode> collection = new List<DocumentNode>();
            CampoService campoSrv = new CampoService(SessionID, Connection, Transaction);
            XmlElement colElement = (XmlElement)contenido.SelectSingleNode("/Root/" + collectionField.XmlPath);
            if (colElement != null)
            {
                DataTable childs = campoSrv.LoadChildren(idDocumento, version, collectionField.Identity);
                if (childs.Rows.Count > 0 && colElement.ChildNodes.Count > 0)
                {
                    DataRow nodeRow = childs.Rows[0];
                    CampoInfo nodeField = campoSrv.GetDetailFromCache((int)nodeRow["Identity"]);
                    // Positions start at 1 to match XPath indexing; the count comes from the XML,
                    // not from the field definitions.
                    for (int itr = 1; itr <= colElement.ChildNodes.Count; itr++)
                    {
                        DocumentNode itemNode = new DocumentNode();
                        itemNode.FieldInfo = nodeField;
                        itemNode.Children = CreateChildNodes(idDocumento, version, nodeField, xmlPath + "/" + nodeField.XmlTag + "[" + itr.ToString() + "]", contenido);
                        collection.Add(itemNode);
                    }
                }
            }
            return collection;
        }

        /// <summary>
        /// Rebuilds node values from XML for the fields under parentField, or under 0 when
        /// parentField is null. Simple fields read their value from contenido at xmlPath through
        /// CreateFieldValue, collections go through CreateCollectionNodes, and other complex fields
        /// recurse with the path extended by their tag. Every level wraps errors again.
        /// </summary>
        [Obsolete ("Reemplazar por CrateJsonObject")]
        private List<DocumentNode> CreateChildNodes(int idDocumento, int version, CampoInfo parentField, string xmlPath, XmlDocument contenido)
        {
            try
            {
                List<DocumentNode> ret = new List<DocumentNode>();
                CampoService srv = new CampoService(SessionID, Connection, Transaction);
                int idp = 0;
                if (parentField != null) idp = parentField.Identity;
                DataTable campos = srv.LoadChildren(idDocumento, version, idp);
                foreach (DataRow rowCampo in campos.Rows)
                {
                    DocumentNode node = new DocumentNode();
                    CampoInfo nodeField = srv.GetDetailFromCache((int)rowCampo["Identity"]);
                    node.FieldInfo = nodeField;
                    if (!nodeField.ComplexType)
                    {
                        node.FieldValue = srv.CreateFieldValue(nodeField, contenido, xmlPath);
                    }
                    else
                    {
                        if (nodeField.Coleccion) node.Children = CreateCollectionNodes(idDocumento, version, nodeField, xmlPath + "/" + nodeField.XmlTag, contenido);
                        else node.Children = CreateChildNodes(idDocumento, version, nodeField, xmlPath + "/" + nodeField.XmlTag, contenido);
                    }
                    ret.Add(node);
                }
                return ret;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear los nodos del documento a partir de XML.", err);
            }
        }

        /// <summary>
        /// Rebuilds an instance's node tree from stored XML starting at /Root; an idRootField of 0
        /// or less starts from the top-level fields, otherwise from that field's children.
        /// </summary>
        [Obsolete ("Reemplazar por CrateJsonObject")]
        public List<DocumentNode> CreateNodes(int idDocumento, int version, XmlDocument contenido, int idRootField)
        {
            List<DocumentNode> ret = new List<DocumentNode>();
            try
            {
                CampoInfo rootField = null;
                if (idRootField > 0)
                {
                    CampoService srv = new CampoService(SessionID, Connection, Transaction);
                    rootField = srv.GetDetailFromCache(idRootField);
                }
                ret = CreateChildNodes(idDocumento, version, rootField, "/Root", contenido);
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear la jerarquía de nodos del documento.", err);
            }
            return ret;
        }

        /// <summary>
        /// Shorthand for the whole document, starting at the top-level fields.
        /// </summary>
        [Obsolete ("Reemplazar por CrateJsonObject")]
        public List<DocumentNode> CreateNodes(int idDocumento, int version, XmlDocument contenido)
        {
            return CreateNodes(idDocumento, version, contenido, 0);
        }

        /// <summary>
        /// Loads a stored instance by folio and rebuilds its JSON content from the stored XML using
        /// the version's field definitions. Only the first row of fxAlmacenByFolio is used; an
        /// unknown folio throws, and that error is wrapped again by the catch. CurrentStep is read
        /// from the workflow when IdWorkflowStep is above 0 and is an empty WorkflowStep otherwise.
        /// StartStep and EndStep may be DBNull; every other column is cast directly and must be
        /// non-null.
        /// </summary>
        public DocumentInstance LoadInstanceJson(string folio)
        {
            DocumentInstance ret = new DocumentInstance();
            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxAlmacenByFolio", Connection, Transaction);
                fx.Parameters.Add("@Folio", DbType.String).Value = folio;
                DataTable tabla = fx.GetTable();
                if (tabla.Rows.Count > 0)
                {
                    DataRow row = tabla.Rows[0];
                    ret.ID = Guid.Parse(row["IdAlmacen"].ToString());
                    ret.Folio = folio;
                    ret.IdDocumento = (int)row["IdDocumento"];
                    ret.TipoDocumento = row["TipoDocumento"].ToString();
                    ret.Version = (int)row["Version"];
                    ret.Fecha = (DateTime)row["Fecha"];
                    ret.Referencia = (string)row["Referencia"];
                    ret.Latitud = (double)row["Latitud"];
                    ret.Longitud = (double)row["Longitud"];
                    ret.Altitud = (double)row["Altitud"];
                    ret.IdUsuarioAsignado = (int)row["IdUsuarioAsignado"];
                    ret.IdWorkflowStep = (int)row["IdWorkflowStep"];
                    ret.IdStatus = (int)row["IdStatus"];
                    ret.Status = row["Status"].ToString();
                    WorkflowService wfSrv = new WorkflowService(SessionID, Connection, Transaction);
                    if (ret.IdWorkflowStep > 0) ret.CurrentStep = wfSrv.GetWorkflowStep(ret.IdDocumento, ret.Version, ret.IdWorkflowStep);
                    else ret.CurrentStep = new WorkflowStep();

                    // DBNull marks a missing start time; HasStartStep records whether StartStep
                    // holds a value, and HasEndStep below does the same for EndStep.
                    if (row["StartStep"] != DBNull.Value)
                    {
                        ret.HasStartStep = true;
                        ret.StartStep = (DateTime)row["StartStep"];
                    }
                    else
                    {
                        ret.HasStartStep = false;
                    }

                    if (row["EndStep"] != DBNull.Value)
                    {
                        ret.HasEndStep = true;
                        ret.EndStep = (DateTime)row["EndStep"];
                    }
                    else
                    {
                        ret.HasEndStep = false;
                    }


                    ret.IdSucursal = (int)row["IdSucursal"];
                    ret.IdEmpresa = (int)row["IdEmpresa"];
                    ret.LastUpdate = (DateTime)row["LastUpdate"];
                    ret.PCUpdate = (string)row["PCUpdate"];
                    ret.UserUpdate = (int)row["UserUpdate"];
                    string contenido = (string)row["Contenido"];
                    // LoadXml on the instance's Contenido document replaces its content with the
                    // stored text.
                    ret.Contenido.LoadXml(contenido);
                    CampoService campoSrv = new CampoService(SessionID, Connection, Transaction);
                    List<CampoInfo> fields = campoSrv.LoadVersionFields(ret.IdDocumento, ret.Version, 0);
                    // The JSON is rebuilt from the XML, so the stored XML is the single source for
                    // both forms of the content.
                    ret.ContenidoJson = CreateJsonObject(ret.IdDocumento, ret.Version, ret.Contenido, fields);
                }
                else throw new BusinessException("No se encontró un documento con el folio: " + folio.ToString());
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar el documento: " + folio, err);
            }
            return ret;
        }

        /// <summary>
        /// Node-based counterpart of LoadInstanceJson: the same row mapping, but the stored XML is
        /// turned into Nodes through CreateNodes instead of into ContenidoJson.
        /// </summary>
        [Obsolete ("Utilizar 'LoadInstanceJson'")]
        public DocumentInstance LoadInstance (string folio)
        {
            DocumentInstance ret = new DocumentInstance();
            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxAlmacenByFolio", Connection, Transaction);
                fx.Parameters.Add("@Folio", DbType.String).Value = folio;
                DataTable tabla = fx.GetTable();
                if (tabla.Rows.Count > 0)
                {
                    DataRow row = tabla.Rows[0];
                    ret.ID = Guid.Parse(row["IdAlmacen"].ToString());
                    ret.Folio = folio;
                    ret.IdDocumento = (int)row["IdDocumento"];
                    ret.TipoDocumento = row["TipoDocumento"].ToString();
                    ret.Version = (int)row["Version"];
                    ret.Fecha = (DateTime)row["Fecha"];
                    ret.Referencia = (string)row["Referencia"];
                    ret.Latitud = (double)row["Latitud"];
                    ret.Longitud = (double)row["Longitud"];
                    ret.Altitud = (double)row["Altitud"];
                    ret.IdUsuarioAsignado = (int)row["IdUsuarioAsignado"];
                    ret.IdWorkflowStep = (int)row["IdWorkflowStep"];
                    ret.IdStatus = (int)row["IdStatus"];
                    ret.Status = row["Status"].ToString();
                    WorkflowService wfSrv = new WorkflowService(SessionID, Connection, Transaction);
                    if (ret.IdWorkflowStep > 0) ret.CurrentStep = wfSrv.GetWorkflowStep(ret.IdDocumento, ret.Version, ret.IdWorkflowStep);
                    else ret.CurrentStep = new WorkflowStep();

                    if (row["StartStep"] != DBNull.Value)
                    {
                        ret.HasStartStep = true;
                        ret.StartStep = (DateTime)row["StartStep"];
                    }
                    else
                    {
                        ret.HasStartStep = false;
                    }

                    if (row["EndStep"] != DBNull.Value)
                    {
                        ret.HasEndStep = true;
                        ret.EndStep = (DateTime)row["EndStep"];
                    }
                    else
                    {
                        ret.HasEndStep = false;
                    }


                    ret.IdSucursal = (int)row["IdSucursal"];
                    ret.IdEmpresa = (int)row["IdEmpresa"];
                    ret.LastUpdate = (DateTime)row["LastUpdate"];
                    ret.PCUpdate = (string)row["PCUpdate"];
                    ret.UserUpdate = (int)row["UserUpdate"];
                    string contenido = (string)row["Contenido"];
                    ret.Contenido.LoadXml(contenido);
                    ret.Nodes = CreateNodes(ret.IdDocumento, ret.Version, ret.Contenido);
                }
                else throw new BusinessException("No se encontró un documento con el folio: " + folio.ToString());
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar el documento: " + folio, err);
            }
            return ret;
        }

        /// <summary>
        /// Lists documents from fxDocumentosCBO for the session user and the given IdSucursal,
        /// sorted by Nombre, using the Connection without the Transaction.
        /// </summary>
        public List<DocumentoItem> LoadList(int idSucursal)
        {
            List<DocumentoItem> ret = null;
            try
            {
                FunctionSQL qsp = new FunctionSQL("Bpm", "fxDocumentosCBO", Connection);
                qsp.SortExpression = "Nombre";
                qsp.Parameters.Add("@IdUsuario", DbType.Int32).Value = Session.User.Identity;
                qsp.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                DataTable tabla = qsp.GetTable();
                ret = tabla.ToList<DocumentoItem>();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de tipos de dato" + err);
            }
            return ret;
        }

        /// <summary>
        /// Returns fxDocumentoDominios for one document version; the error message names the
        /// document and version as id.version.
        /// </summary>
        public DataTable LoadDominios(int idDocumento, int version)
        {
            DataTable tabla = null;
            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxDocumentoDominios", Connection, Transaction);
                fx.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                fx.Parameters.Add("@Version", DbType.Int32).Value = version;
                tabla = fx.GetTable();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de dominios del documento: " + idDocumento.ToString() + "." + version.ToString(), err);
            }
            return tabla;
        }

        /// <summary>
        /// Same parameters and result shape as LoadListAsignados, read from
        /// fxDocumentosAsigandosOffline.
        /// </summary>
        public DataTable LoadListAsignadosOffline(DateTime fechaInicial, DateTime fechaFinal, int idDocumento, int idUsuarioAsignado)
        {
            DataTable ret = null;
            try
            {
                FunctionSQL sp = new FunctionSQL("Bpm", "fxDocumentosAsigandosOffline", Connection, Transaction);
                sp.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaInicial;
                sp.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFinal;
                sp.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                sp.Parameters.Add("@IdUsuarioAsignado", DbType.Int32).Value = idUsuarioAsignado;
                ret = sp.GetTable();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de documentos asignados al usuario.", err);
            }
            return ret;
        }

        /// <summary>
        /// Returns full CampoInfo details for every field id listed by fxCamposComplexType, fetched
        /// with one GetDetail call per row. When the function returns no rows the result is null,
        /// not an empty list, so callers must check for null.
        /// </summary>
        public List<CampoInfo> LoadFieldsComplexType(int idDocumento, int version)
        {
            List<CampoInfo> ret = null;
            try
            {
                FunctionSQL fx = new FunctionSQL("Bpm", "fxCamposComplexType", Connection, Transaction);
                fx.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                fx.Parameters.Add("@Version", DbType.Int32).Value = version;
                DataTable tabla = fx.GetTable();
                if (tabla.Rows.Count > 0)
                {
                    ret = new List<CampoInfo>();
                    CampoService campoSrv = new CampoService(SessionID, Connection, Transaction);
                    foreach (DataRow row in tabla.Rows)
                    {
                        CampoInfo campo = new CampoInfo();
                        campoSrv.GetDetail((int)row["IdCampo"], campo, false);
                        ret.Add(campo);
                    }
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar los complex type.", err);
            }
            return ret;
        }

        /// <summary>
        /// Points the catalog base at BPM Documentos for this session and keeps the connection and
        /// transaction that every service created by this class receives. The shorter constructors
        /// chain here with a null transaction and, last, a null connection.
        /// </summary>
        public DocumentoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("BPM", "Documentos", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public DocumentoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public DocumentoService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        /// <summary>
        /// Internal parameterless form, chaining down with no connection or transaction.
        /// </summary>
        internal DocumentoService()
            : this(Guid.Empty)
        {
        }

        /// <summary>
        /// Lets the base load the catalog row into ItemInfo, then copies the document columns, with
        /// the Xsd column feeding Esquema. The direct casts need Version, IdEnsamblado and
        /// FiltroPeriodo to be non-null.
        /// </summary>
        public override void GetDetail(int idDocumento, DocumentoInfo documento, bool checkStatus)
        {
            base.GetDetail(idDocumento, documento, checkStatus);

            documento.Nombre = ItemInfo["Nombre"].ToString();
            documento.Esquema = ItemInfo["Xsd"].ToString();
            documento.Version = (int)ItemInfo["Version"];
            documento.ClaseBusiness = ItemInfo["ClaseBusiness"].ToString();
            documento.IdEnsamblado = (int)ItemInfo["IdEnsamblado"];
            documento.FiltroPeriodo = (bool)ItemInfo["FiltroPeriodo"];
        }

        public override DocumentoInfo Update(DocumentoInfo documento)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = documento.Nombre;
            SPUpdate.Parameters.Add("@Xsd", DbType.String).Value = documento.Esquema;
            SPUpdate.Parameters.Add("@ClaseBusiness", DbType.String).Value = documento.ClaseBusiness;
            SPUpdate.Parameters.Add("@IdEnsamblado", DbType.Int32).Value = documento.IdEnsamblado;
            SPUpdate.Parameters.Add("@FiltroPeriodo", DbType.Boolean).Value = documento.FiltroPeriodo;
            return base.Update(documento);
        }

        /// <summary>
        /// Only an exactly empty Nombre is rejected; a null Nombre passes this check and goes on to
        /// the base validation.
        /// </summary>
        protected override bool ValidateInfo(DocumentoInfo documento)
        {
            if (documento.Nombre == string.Empty) throw new BusinessException("El nombre del documento es un campo requerido.");
            return base.ValidateInfo(documento);
        }

        /// <summary>
        /// Returns an unsaved DocumentoInfo without touching the database.
        /// </summary>
        public override DocumentoInfo Create()
        {
            return new DocumentoInfo();
        }
    }
}

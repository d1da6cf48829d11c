/*
 * Stores and loads field definitions for one version of a document as a tree in the BPM "Campos"
 * table, and turns field values kept as XML attributes into typed value objects or JSON tokens. On
 * reads, GetDetail fills a CampoInfo, MapData adds its data type, its dataset and where each
 * dataset parameter gets its value, and LoadVersionFields expands each child into a full subtree.
 * CreateFieldValue finds the field's element by XPath and reads the attribute named by XmlTag. For
 * fields backed by a dataset it gets the visible text through GetFieldParameters and
 * GetDisplayValue. Lists of version fields are cached in Server.Cache for one day, and
 * SaveHierarchy removes those entries before it saves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using Miratix.Data;
using Miratix.Kernel.Common;        
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Each helper service, SQL function and stored procedure created in this class gets this
    /// instance's Connection and Transaction, so they all use the transaction the caller supplied.
    /// </summary>
    public class CampoService : HierarchyService<CampoInfo>
    {
        /// <summary>
        /// Only complex-type nodes get an icon here: a collection gets a grid glyph and any other
        /// complex node a folder glyph. Simple fields keep whatever Icon they already had.
        /// </summary>
        protected override void SetIcon(CampoInfo node)
        {
            if (node.ComplexType)
            {
                if (node.Coleccion) node.Icon = "glyphicon glyphicon-th";
                else node.Icon = "glyphicon glyphicon-folder-close";
            }
        }

        /// <summary>
        /// Runs the Bpm.fxCamposSearch table function filtered by document, version, parent and
        /// keyword, and maps each returned row to a CampoItem. Any failure is rethrown as a
        /// BusinessException with a fixed message and the original as inner exception.
        /// </summary>
        public List<CampoItem> SearchKeyword(int idDocumento, int version, int idPadre, string keyword)
        {
            List<CampoItem> list = null;

            try
            {
                FunctionSQL fxItems = new FunctionSQL("Bpm", "fxCamposSearch", Connection, Transaction);
                fxItems.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                fxItems.Parameters.Add("@Version", DbType.Int32).Value = version;
                fxItems.Parameters.Add("@IdPadre", DbType.Int32).Value = idPadre;
                fxItems.Parameters.Add("@Keyword", DbType.String).Value = keyword;

                DataTable dt = fxItems.GetTable();
                list = DataTableUtils.ToList<CampoItem>(dt);
            }
            catch (Exception err)
            {
                throw new BusinessException("Mensaje", err);
            }

            return list;
        }

        /// <summary>
        /// Builds the name-to-value map that GetDisplayValue passes to the field's dataset. Each
        /// parameter's value is the attribute XmlTag of its source field, read from the element at
        /// "/Root/" plus the source field's XmlPath. Returns null rather than an empty map when the
        /// field has no parameters.
        /// </summary>
        private Dictionary<string, string> GetFieldParameters(CampoInfo campo, XmlDocument contenido)
        {
            Dictionary<string, string> parameters = null;

            try
            {
                if (campo.Parametros.Count > 0)
                {
                    parameters = new Dictionary<string, string>();
                    foreach (CampoInfo.Parametro parametro in campo.Parametros)
                    {
                        string val = string.Empty;
                        // If the source element is missing, the parameter is still added with an
                        // empty string, so the dataset gets every configured name.
                        XmlElement multiElement = (XmlElement)contenido.SelectSingleNode("/Root/" + parametro.CampoOrigen.XmlPath);
                        if (multiElement != null)
                        {
                            val = multiElement.Attributes[parametro.CampoOrigen.XmlTag].Value;
                        }

                        // Dictionary.Add throws on a duplicate key, so two parameters with the
                        // same Nombre make the whole call fail.
                        parameters.Add(parametro.Nombre, val);
                    }
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al generar los parámetros del campo", err);
            }

            return parameters;
        }

        /// <summary>
        /// Finds the visible text for a stored value. It runs the field's dataset with parameters
        /// taken from the same content, keeps the rows whose ValueMember equals the value, and
        /// returns DisplayMember from the first match. Returns an empty string when no row matches.
        /// </summary>
        private string GetDisplayValue(CampoInfo campo, XmlDocument contenido, object value)
        {
            string qryResult = string.Empty;

            try
            {
                Dictionary<string, string> parameters = GetFieldParameters(campo, contenido);

                DatasetService dao = new DatasetService(this.SessionID, Connection, Transaction);
                DataTable dt = dao.GetDataset(campo.IdDataset, parameters);

                // The value is compared as quoted text, with single quotes doubled for the
                // RowFilter syntax. For example, O'Neil becomes ValueMember='O''Neil'.
                DataView dv = new DataView(dt, campo.ValueMember + "='" + value.ToString().Replace("'", "''") + "'", string.Empty, DataViewRowState.CurrentRows);
                if (dv.Count > 0)
                {
                    DataRowView drv = dv[0];
                    qryResult = drv[campo.DisplayMember].ToString();
                }
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al obtener el valor visible para el campo:" + campo.XmlPath + "@" + campo.Nombre, err);
            }

            return qryResult;
        }

        /// <summary>
        /// Builds a JSON token from the attribute at xmlPath. If contenido is null or the element
        /// or attribute is missing, it returns a default for the type. A tag not handled below
        /// gives null. Text that is present but cannot be parsed throws instead of falling back to
        /// the default.
        /// </summary>
        public JToken CreateJsonValue(CampoInfo campo, XmlDocument contenido, string xmlPath)
        {
            string val = null;
            JToken jsonValue = null;

            if (contenido != null)
            {
                XmlElement multiElement = (XmlElement)contenido.SelectSingleNode(xmlPath);
                if (multiElement != null)
                    if (multiElement.Attributes[campo.XmlTag] != null) val = multiElement.Attributes[campo.XmlTag].Value;
            }
            
            // Defaults by tag: STRING is "", BOOLEAN is false, the number types are 0, the date
            // types are 1900-01-01, and ENTITY is Guid.Empty as text.
            TipoDatoInfo tipoDato = campo.TipoDato;
            if (tipoDato.Tag == "STRING")
            {
                string result = "";
                if (contenido != null && val != null) result = val;

                jsonValue = new JValue(result);
            }
            else if (tipoDato.Tag == "BOOLEAN")
            {
                bool result = false;
                if (contenido != null && val != null) result = bool.Parse(val);

                jsonValue = new JValue(result);
            }
            else if (tipoDato.Tag == "INT" | tipoDato.Tag == "BIGINT" |
                tipoDato.Tag == "DECIMAL")
            {
                decimal result = 0;
                // INT, BIGINT and DECIMAL are all returned as decimal. Blank or whitespace-only
                // text stays 0 instead of being passed to decimal.Parse, so "42" gives 42m and "
                // " gives 0m.
                if (contenido != null && val != null && val.Trim() != string.Empty) result = decimal.Parse(val);

                    jsonValue = new JValue(result);
            }
            else if (tipoDato.Tag == "DATE" | tipoDato.Tag == "TIME" |
                tipoDato.Tag == "DATETIME")
            {
                DateTime result = new DateTime(1900, 1, 1); 
                if (contenido != null && val != null) result = DateTime.Parse(val);

                jsonValue = new JValue(result);
            }
            else if (tipoDato.Tag == "LOCATION")
            {
                // When there is no stored value, this fixed coordinate pair is the default. Stored
                // text must be JSON that deserializes to Position.
                Position result = new Position(20.677034, -103.346984);
                if (contenido != null && val != null)
                    result = JsonConvert.DeserializeObject<Position>(val);

                // Positions and files are returned as JObjects built from the whole object, unlike
                // the scalar types, which are single JValues.
                jsonValue = JObject.FromObject(result);
            }
            else if (tipoDato.Tag == "FILE" | tipoDato.Tag == "IMAGE")
            {
                Business.FileInfo file = new Business.FileInfo();
                // Guid.Parse runs before the comparison, so text that is not a GUID throws. An
                // empty GUID skips the file load and returns a blank FileInfo.
                if (contenido != null && val != null && Guid.Parse(val) != Guid.Empty)
                {
                    Guid idFile = Guid.Parse(val);
                    Business.FileService fileDAO = new Business.FileService(SessionID, Connection, Transaction);
                    file = fileDAO.Load(idFile);
                }

                jsonValue = JObject.FromObject(file);
            }
            else if (tipoDato.Tag == "ENTITY")
            {
                Guid result = Guid.Empty;
                if (contenido != null && val != null) result = Guid.Parse(val);

                // ENTITY values are returned as GUID strings here, while CreateFieldValue stores a
                // Guid object.
                jsonValue = new JValue(result.ToString());
            }

            return jsonValue;
        }

        /// <summary>
        /// Maps a type tag to an empty value holder. All scalar and date tags share SimpleValue,
        /// which is given the type; LOCATION, FILE/IMAGE and ENTITY each have their own class. An
        /// unknown tag returns null.
        /// </summary>
        public IFieldValue CreateFieldValue(TipoDatoInfo tipoDato)
        {
            IFieldValue jsonValue = null;

            if (tipoDato.Tag == "STRING" | tipoDato.Tag == "INT" |
                tipoDato.Tag == "BIGINT" | tipoDato.Tag == "DECIMAL" |
                tipoDato.Tag == "DATE" | tipoDato.Tag == "TIME" |
                tipoDato.Tag == "DATETIME" | tipoDato.Tag == "BOOLEAN")
            {
                jsonValue = new SimpleValue(tipoDato);
            }
            else if (tipoDato.Tag == "LOCATION")
            {
                jsonValue = new PositionValue();
            }
            else if (tipoDato.Tag == "FILE" | tipoDato.Tag == "IMAGE")
            {
                jsonValue = new FileValue();                
            }
            else if (tipoDato.Tag == "ENTITY")
            {
                jsonValue = new EntityValue();
            }
            
            return jsonValue;
        }
        
        /// <summary>
        /// Finds the field by its own XmlPath under the /Root element.
        /// </summary>
        public IFieldValue CreateFieldValue(CampoInfo campo, XmlDocument contenido)
        {
            IFieldValue jsonValue = CreateFieldValue(campo, contenido, "/Root/" + campo.XmlPath);
            return jsonValue;
        }

        /// <summary>
        /// Starts from the empty holder for the field's type and fills it only when both the
        /// element at xmlPath and its XmlTag attribute exist; otherwise the empty holder is
        /// returned. Unlike CreateJsonValue, contenido cannot be null here. Any failure is rethrown
        /// as a BusinessException naming the field.
        /// </summary>
        public IFieldValue CreateFieldValue(CampoInfo campo, XmlDocument contenido, string xmlPath)
        {
            try {
                IFieldValue jsonValue = CreateFieldValue(campo.TipoDato);
                
                XmlElement multiElement = (XmlElement)contenido.SelectSingleNode(xmlPath);
                if (multiElement != null)
                {
                    if (multiElement.Attributes[campo.XmlTag] != null)
                    {
                        string strData = multiElement.Attributes[campo.XmlTag].Value;

                        if (jsonValue is SimpleValue) {
                            // The empty SimpleValue is replaced by one built from the raw
                            // attribute text, and the type checks below then test this new object.
                            jsonValue = new SimpleValue(campo.TipoDato, strData);

                            // Display text is looked up only for fields with a dataset whose value
                            // is neither empty nor "0". A value of "0" therefore never runs the
                            // dataset query, and its DisplayValue stays unset.
                            if (campo.IdDataset > 0 && jsonValue.Value.ToString() != string.Empty && jsonValue.Value.ToString() != "0")
                            {
                                jsonValue.DisplayValue = GetDisplayValue(campo, contenido, jsonValue.Value); 
                            }
                        }
                        if (jsonValue is FileValue)
                        {
                            // Text that is not a GUID makes Guid.Parse throw, which the catch
                            // below wraps. An empty GUID leaves the FileValue as it was created.
                            Guid idFile = Guid.Parse(strData);
                            if (idFile != Guid.Empty)
                            {
                                Business.FileService serviceFile = new Business.FileService(SessionID, Connection, Transaction);
                                FileValue file = (FileValue)jsonValue;

                                file.File = serviceFile.Load(idFile);
                                // Value and OldValue are both set to the loaded file's ID, so they
                                // are equal right after loading.
                                file.Value = file.File.ID;
                                file.OldValue = file.File.ID;
                            }
                        }
                        if (jsonValue is PositionValue) {
                            PositionValue jsonPos = (PositionValue)jsonValue;
                            // Both the parsed point and the raw JSON text are kept: the text goes
                            // into Value and OldValue.
                            jsonPos.Point = JsonConvert.DeserializeObject<Position>(strData);

                            jsonPos.Value = strData;
                            jsonPos.OldValue = strData;
                        }
                        if (jsonValue is EntityValue)
                        {
                            // The entity value is stored as a Guid object; invalid text throws and
                            // is wrapped below.
                            jsonValue.Value = Guid.Parse(strData);
                        }
                    }

                }

                return jsonValue;
            }
            catch (Exception err) {
                throw new BusinessException("Error al crear un valor para el campo: " + campo.Nombre, err);
            }
        }

        /// <summary>
        /// Deserializes a client-supplied JSON value into the holder class for the type tag, and
        /// returns null for an unknown tag. Scalar and date tags end up as SimpleValue through two
        /// separate branches. Errors are rethrown as a plain Exception whose message includes the
        /// raw JSON.
        /// </summary>
        public IFieldValue CreateFieldValue(TipoDatoInfo tipoDato, string jsonValue)
        {
            IFieldValue returnVal = null;

            try
            {
                if (tipoDato.Tag == "STRING" | tipoDato.Tag == "INT" |
                    tipoDato.Tag == "BIGINT" | tipoDato.Tag == "DECIMAL" |
                    tipoDato.Tag == "BOOLEAN")
                {
                    returnVal = JsonConvert.DeserializeObject<SimpleValue>(jsonValue);
                }
                else if (tipoDato.Tag == "DATE" | tipoDato.Tag == "TIME" |
                    tipoDato.Tag == "DATETIME")
                {
                    returnVal = JsonConvert.DeserializeObject<SimpleValue>(jsonValue);
                }
                else if (tipoDato.Tag == "LOCATION")
                {
                    returnVal = JsonConvert.DeserializeObject<PositionValue>(jsonValue);
                }
                else if (tipoDato.Tag == "FILE" | tipoDato.Tag == "IMAGE")
                {
                    returnVal = JsonConvert.DeserializeObject<FileValue>(jsonValue);
                }
                else if (tipoDato.Tag == "ENTITY")
                {
                    returnVal = JsonConvert.DeserializeObject<EntityValue>(jsonValue);
                }
            }
            catch (Exception err)
            {
                throw new Exception("Error al deserializar el valor del nodo: " + jsonValue, err);
            }

            return returnVal;
        }

        /// <summary>
        /// Runs the BPM.CamposRefresh procedure with the field id and the completeBranch flag.
        /// Which rows it recalculates is decided inside the procedure.
        /// </summary>
        public void UpdatePaths(int idCampo, bool completeBranch)
        {
            try
            {
                StoredProcedure procFacet = new StoredProcedure("BPM", "CamposRefresh", Connection, Transaction);
                procFacet.Parameters.Add("@Id", DbType.Int32).Value = idCampo;
                procFacet.Parameters.Add("@CompleteBranch", DbType.Boolean).Value = completeBranch;
                procFacet.Execute();
            }
            catch(Exception err)
            {
                throw new BusinessException("Error al actualizar las rutas del campo y/o sus nodos hijo", err);
            }
        }

        /// <summary>
        /// Returns the direct children of idPadre in one document version, sorted by Orden, as a
        /// raw table. LoadVersionFields reads its Identity column.
        /// </summary>
        public DataTable LoadChildren(int idDocumento, int version, int idPadre)
        {
            DataTable dt = null;

            try
            {
                FunctionSQL sql = new FunctionSQL("Bpm", "fxCamposChildrenByDocument", Connection, Transaction);
                sql.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                sql.Parameters.Add("@Version", DbType.Int32).Value = version;
                sql.Parameters.Add("@IdPadre", DbType.Int32).Value = idPadre;
                sql.SortExpression = "Orden";

                dt = sql.GetTable();
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al cargar la lista de nodos hijo: " + idPadre.ToString(), err);
            }

            return dt;
        }

        /// <summary>
        /// Returns the full subtree of each child of idPadre, cached for one day under a key built
        /// from document, version and parent. For example, document 12, version 3, parent 0 gives
        /// the key "VERSION_FIELDS_12_3_0".
        /// </summary>
        public List<CampoInfo> LoadVersionFields(int idDocumento, int version, int idPadre)
        {
            string cacheKey = "VERSION_FIELDS_" + idDocumento.ToString() + "_" + version.ToString() + "_" + idPadre.ToString();
            
            List<CampoInfo> versionFields = new List<CampoInfo>();

            if (!Server.Cache.Contains(cacheKey))
            {                
                DataTable dt = LoadChildren(idDocumento, version, idPadre);
                foreach(DataRow row in dt.Rows)
                {
                    int id = (int)row["Identity"];

                    CampoInfo campo = new CampoInfo();
                    // Each child is loaded separately by its id with checkStatus false. It then
                    // gets its icon, and its descendants come from LoadHierarchy, so the number of
                    // queries grows with the number of children.
                    GetDetail(id, campo, false);
                    SetIcon(campo);
                    campo.Children = LoadHierarchy(campo.IdCompany, id);

                    versionFields.Add(campo);
                }

                // RemoveVersionFieldsCache, called from SaveHierarchy, removes this entry;
                // otherwise it expires after one day.
                Server.Cache.Add(cacheKey, versionFields, TimeSpan.FromDays(1.0));
            }
            else
            {
                versionFields = (List<CampoInfo>)Server.Cache[cacheKey];
            }
                       
            return versionFields;
        }
                
        /// <summary>
        /// Internal constructor with an empty session id and no connection or transaction.
        /// </summary>
        internal CampoService() : this(Guid.Empty, null, null)
        { }

        public CampoService(Guid sessionID) : this(sessionID, null, null)
        { }

        public CampoService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        { }


        /// <summary>
        /// Every other constructor chains here; the schema and table names go to the base service,
        /// and the connection and transaction are stored for later commands.
        /// </summary>
        public CampoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("BPM", "Campos", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }


        public override CampoInfo Create()
        {
            return new CampoInfo();
        }


        /// <summary>
        /// The base class fills the common properties from the JSON. For simple fields, the nested
        /// TipoDato JSON becomes a TipoDatoInfo. ClassPath and MemberPath must be present as keys,
        /// because calling ToString on a missing one throws; the catch rethrows with the JSON in
        /// the message.
        /// </summary>
        public override CampoInfo Create(string json)
        {
            try
            {
                CampoInfo campo = base.Create(json);
                JObject jsContent = JObject.Parse(json);

                if (!campo.ComplexType)
                {
                    TipoDatoService serviceTipoDato = new TipoDatoService(this.SessionID, Connection, Transaction);
                    campo.TipoDato = serviceTipoDato.Create(jsContent["TipoDato"].ToString());
                }

                campo.ClassPath = jsContent["ClassPath"].ToString();
                campo.MemberPath = jsContent["MemberPath"].ToString();

                return campo;
            }
            catch (Exception err)
            {
                throw new Exception("Error al crear una instancia del campo a través de JSON: " + json, err);
            }
        }


        /// <summary>
        /// Saves a placeholder node named "Nuevo nodo" under the given parent. The save goes
        /// through a separate CampoService that shares the connection and transaction, so the
        /// parameters that Update adds go onto that instance's SPUpdate and not this one's.
        /// </summary>
        public override CampoInfo Create(int idParent, int idCompany)
        {
            try
            {
                CampoInfo campo = new CampoInfo();
                campo.IdPadre = idParent;
                campo.Nombre = "Nuevo nodo";
                campo.IdCompany = idCompany;
                
                CampoService service = new CampoService(this.SessionID, Connection, Transaction);
                campo = service.Update(campo);

                return campo;
            }
            catch (Exception err)
            {
                throw new BusinessException("Error al crear un nuevo nodo en la jerarquía (Campo)", err);
            }
        }

        /// <summary>
        /// The casts need each column to be non-null and of exactly the listed type: int, long for
        /// Longitud, decimal for the limits, and bool for the flags. Otherwise the cast throws.
        /// </summary>
        protected override void MapData(CampoInfo campo)
        {
            base.MapData(campo);

            campo.IdDocumento = (int)this.ItemInfo["IdDocumento"];
            campo.Version = (int)this.ItemInfo["Version"];
            campo.Etiqueta = this.ItemInfo["Etiqueta"].ToString();
            campo.XmlTag = this.ItemInfo["XmlTag"].ToString();
            campo.NombreLargo = this.ItemInfo["NombreLargo"].ToString();
            campo.IdTipoDato = (int)this.ItemInfo["IdTipoDato"];
            campo.Longitud = (long)this.ItemInfo["Longitud"];
            campo.IdDataset = (int)this.ItemInfo["IdDataset"];
            campo.DisplayMember = this.ItemInfo["DisplayMember"].ToString();
            campo.ValueMember = this.ItemInfo["ValueMember"].ToString();
            campo.OcurrenciaMaxima = (int)this.ItemInfo["OcurrenciaMax"];
            campo.OcurrenciaMinima = (int)this.ItemInfo["OcurrenciaMin"];
            campo.LimiteInferior = (decimal)this.ItemInfo["LimiteInferior"];
            campo.LimiteSuperior = (decimal)this.ItemInfo["LimiteSuperior"];
            campo.RegularExpression = this.ItemInfo["RegularExpression"].ToString();
            campo.CampoCorrelacion = (int)this.ItemInfo["CampoCorrelacion"];
            campo.ExpresionCorrelacion = this.ItemInfo["ExpresionCorrelacion"].ToString();
            campo.ExpresionValidacion = this.ItemInfo["ExpresionValidacion"].ToString();
            campo.ComplexType = (bool)this.ItemInfo["ComplexType"];
            campo.Coleccion = (bool)this.ItemInfo["Coleccion"];
            campo.ClassPath = this.ItemInfo["ClassPath"].ToString();
            campo.MemberPath = this.ItemInfo["MemberPath"].ToString();
            campo.XmlPath = this.ItemInfo["XmlPath"].ToString();

            // A field with no type id, such as a complex node, keeps whatever TipoDato it already
            // had.
            if (campo.IdTipoDato > 0)
            {
                TipoDatoService dao = new TipoDatoService(this.SessionID, Connection, Transaction);
                campo.TipoDato = dao.GetDetailFromCache(campo.IdTipoDato); 
            }

            if (campo.IdDataset > 0)
            {
                DatasetService dao = new DatasetService(this.SessionID, Connection, Transaction);
                campo.Dataset = dao.GetDetailFromCache(campo.IdDataset);

                FunctionSQL sql = new FunctionSQL("Bpm", "fxCampoParametros", Connection, Transaction);
                sql.Parameters.Add("@IdCampo", DbType.Int32).Value = campo.Identity;

                DataTable dt = sql.GetTable("Parametros");
                // Only parameters declared by the dataset are considered. Each one is matched by
                // name against the fxCampoParametros rows, and declared names with no mapping row
                // are skipped.
                foreach (DatasetParametro datasetParametro in campo.Dataset.Parametros)
                {
                    DataView dv = new DataView(dt, "Nombre='" + datasetParametro.Nombre + "'", string.Empty, DataViewRowState.CurrentRows);
                    if (dv.Count > 0)
                    {
                        DataRowView row = dv[0];
                        int idParametro = (int)row["IdCampoParametro"];
                        int idCampoOrigen = (int)row["IdCampoOrigen"];

                        // A parameter whose source is the field itself is rejected, because its
                        // dataset query would need the field's own value.
                        if (idCampoOrigen != campo.Identity) {
                            CampoInfo.Parametro parametro = new CampoInfo.Parametro();
                            parametro.IdParametro = idParametro;
                            parametro.Nombre = datasetParametro.Nombre;
                            parametro.IdCampoOrigen = idCampoOrigen;

                            if (parametro.IdCampoOrigen > 0) {
                                CampoService campoDAO = new CampoService(this.SessionID, Connection, Transaction);
                                parametro.CampoOrigen = campoDAO.GetDetailFromCache(idCampoOrigen);
                            }

                            campo.Parametros.Add(parametro);
                        }
                        else
                        {
                            throw new BusinessException("Se ha especificado a sí mismo como un parámetro y ésto ocasiona un ciclo infinito.");
                        }
                    }
                }
            }

        }


        public override void GetDetail(int itemID, CampoInfo campo, bool checkStatus)
        {
            base.GetDetail(itemID, campo, checkStatus);            
        }


        /// <summary>
        /// Clears the fixed "VERSION_FIELDS" key before saving, along with the per-version keys
        /// of every parent in the saved tree (the top level is saved under parent 0) and of the
        /// parents of the deleted nodes.
        /// </summary>
        public override List<CampoInfo> SaveHierarchy(List<CampoInfo> nodes, List<CampoInfo> deletedNodes)
        {
            Server.Cache.Remove("VERSION_FIELDS");
            RemoveVersionFieldsCache(nodes, 0);
            if (deletedNodes != null)
                deletedNodes.ForEach(node => RemoveVersionFieldsCache(new List<CampoInfo> { node }, node.IdPadre));

            // The cache entries are removed before the base save runs, so they are already gone
            // whether or not the save succeeds.
            return base.SaveHierarchy(nodes, deletedNodes);
        }

        /// <summary>
        /// Walks the tree depth first, removing the key for each node's document, version and the
        /// given parent, then recursing with the node's Identity as the parent. For example, node 7
        /// of document 12, version 3 at the top level clears "VERSION_FIELDS_12_3_0", and its
        /// children clear "VERSION_FIELDS_12_3_7".
        /// </summary>
        private void RemoveVersionFieldsCache(List<CampoInfo> list, int idPadre)
        {
            if (list == null) return;
            foreach (CampoInfo node in list)
            {
                Server.Cache.Remove("VERSION_FIELDS_" + node.IdDocumento.ToString() + "_" + node.Version.ToString() + "_" + idPadre.ToString());
                RemoveVersionFieldsCache(node.Children, node.Identity);
            }
        }

        /// <summary>
        /// Every column is added to the inherited SPUpdate command before base.Update runs it, so
        /// new columns must be added here, ahead of the base call. After that, the dataset
        /// parameter rows are replaced as a whole.
        /// </summary>
        public override CampoInfo Update(CampoInfo campo)
        {
            //Valores del Llamado al Sp de Actualización
            SPUpdate.Parameters.Add("@IdDocumento", DbType.Int32).Value = campo.IdDocumento;
            SPUpdate.Parameters.Add("@Version", DbType.Int32).Value = campo.Version;
            SPUpdate.Parameters.Add("@Etiqueta", DbType.String).Value = campo.Etiqueta;
            SPUpdate.Parameters.Add("@XmlTag", DbType.String).Value = campo.XmlTag;
            SPUpdate.Parameters.Add("@NombreLargo", DbType.String).Value = campo.NombreLargo;
            SPUpdate.Parameters.Add("@IdTipoDato", DbType.Int32).Value = campo.IdTipoDato;
            SPUpdate.Parameters.Add("@Longitud", DbType.Int64).Value = campo.Longitud;
            SPUpdate.Parameters.Add("@IdDataset", DbType.Int32).Value = campo.IdDataset;
            SPUpdate.Parameters.Add("@DisplayMember", DbType.String).Value = campo.DisplayMember;
            SPUpdate.Parameters.Add("@ValueMember", DbType.String).Value = campo.ValueMember;
            SPUpdate.Parameters.Add("@ComplexType", DbType.Boolean).Value = campo.ComplexType;
            SPUpdate.Parameters.Add("@Coleccion", DbType.Boolean).Value = campo.Coleccion;
            SPUpdate.Parameters.Add("@OcurrenciaMin", DbType.Int32).Value = campo.OcurrenciaMinima;
            SPUpdate.Parameters.Add("@OcurrenciaMax", DbType.Int32).Value = campo.OcurrenciaMaxima;
            SPUpdate.Parameters.Add("@LimiteInferior", DbType.Decimal).Value = campo.LimiteInferior;
            SPUpdate.Parameters.Add("@LimiteSuperior", DbType.Decimal).Value = campo.LimiteSuperior;
            SPUpdate.Parameters.Add("@RegularExpression", DbType.String).Value = campo.RegularExpression;
            SPUpdate.Parameters.Add("@CampoCorrelacion", DbType.Int32).Value = campo.CampoCorrelacion;
            SPUpdate.Parameters.Add("@ExpresionCorrelacion", DbType.String).Value = campo.ExpresionCorrelacion;
            SPUpdate.Parameters.Add("@ExpresionValidacion", DbType.String).Value = campo.ExpresionValidacion;
            SPUpdate.Parameters.Add("@Orden", DbType.Int32).Value = campo.Orden;

            // The parameter rows below use newCampo.Identity, so a field saved for the first time
            // gets its rows under its new id.
            CampoInfo newCampo = base.Update(campo);

            //Actualización de los parámetros en caso de que el campo tenga un dataset
            if (campo.IdDataset > 0)
            {
                // All existing parameter rows for the field are deleted before the current list is
                // inserted, so parameters removed from the list disappear.
                StoredProcedure procParams = new StoredProcedure("Bpm", "CampoParametrosDEL", Connection, Transaction);
                procParams.Parameters.Add("@IdCampo", DbType.Int32).Value = newCampo.Identity;
                procParams.Execute();
                foreach (CampoInfo.Parametro parametro in campo.Parametros)
                {                    
                    // A parameter that points to the field itself throws here. By then the delete
                    // and any earlier inserts in this loop have already run on the shared
                    // connection and transaction.
                    if (parametro.IdCampoOrigen != newCampo.Identity)
                    {
                        StoredProcedure procParam = new StoredProcedure("Bpm", "CampoParametroUPD", Connection, Transaction);
                        procParam.Parameters.Add("@IdCampo", DbType.Int32).Value = newCampo.Identity;
                        procParam.Parameters.Add("@Nombre", DbType.String).Value = parametro.Nombre;
                        procParam.Parameters.Add("@IdCampoOrigen", DbType.Int32).Value = parametro.IdCampoOrigen;
                        procParam.Execute();
                    }
                    else
                    {
                        throw new BusinessException("El parámetro '" + parametro.Nombre + "' hace referencia al campo que lo contiene y genera una referencia cíclica.");
                    }                    
                }
            }
        
            return newCampo;
        }
    }
}

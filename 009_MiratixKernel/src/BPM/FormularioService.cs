using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data;
using System.ServiceModel;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;


namespace Miratix.Kernel.BPM
{
    //=========================================================================
    /// <summary>
    /// Servicio de la entidad Formulario.
    /// </summary>
    public class FormularioService: CatalogService<FormularioInfo>
    {
		#region Métodos de Negocio
        //=====================================================================
        /// <summary>
        /// Entrega la lista de formularios dado un documento.
        /// </summary>
        /// <param name="idDocumento">Identificador del documento.</param>
        /// <param name="version">Versión del documento.</param>
        /// <returns>Lista de formularios dado el documento.</returns>
        public List<FormularioItem> LoadList(int idDocumento, int version)
        {
            List<FormularioItem> data = null;

            try
            {
                FunctionSQL fs = new FunctionSQL("Bpm", "fxDocumentoFormularios", this.Connection, Transaction);
                fs.Parameters.Add("@IdDocumento", DbType.Int32).Value = idDocumento;
                fs.Parameters.Add("@Version", DbType.Int32).Value = version;
                fs.SortExpression = "Nombre";
                DataTable dt = fs.GetTable();

                data = DataTableUtils.ToList<FormularioItem>(dt);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de formularios del documento: " + idDocumento.ToString() + ", ver. " + version.ToString(), ex);
            }

            return data;
        }
        //=====================================================================
        /// <summary>
        /// Entrega la lista de los campos en un formulario dado.
        /// </summary>
        /// <param name="idFormulario">Id del formulario.</param>
        /// <returns>Lista de los identificadores de campos.</returns>
        internal List<int> LoadFields(int idFormulario)
        {
            DataTable dt = null;
            List<int> campos = new List<int>();

            try
            {
                FunctionSQL fs = new FunctionSQL("Bpm", "fxFormularioCampos", this.Connection, Transaction);
                fs.Parameters.Add("@IdFormulario", DbType.Int32).Value = idFormulario;
                dt = fs.GetTable();

                foreach (DataRow item in dt.Rows)
                {
                    int idCampo = (int)item["IdCampo"];
                    campos.Add(idCampo);
                }

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los campos del formulario.", ex);
            }

            return campos;
        }
        //=====================================================================
        /// <summary>
        /// Entrega la lista de los iconos para mapa.
        /// </summary>
        /// <returns>Lista de los iconos.</returns>
        public List<MapIcon> LoadMapIcons()
        {
            List<MapIcon> data = null;

            try
            {
                FunctionSQL fs = new FunctionSQL("Bpm", "fxMapIcons", this.Connection, Transaction);
                DataTable dt = fs.GetTable();

                data = DataTableUtils.ToList<MapIcon>(dt);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la lista de iconos para mapa", ex);
            }

            return data;
        }
        //=====================================================================
        /// <summary>
        /// Crea un objeto FormControl apropiado de acuerdo al Control incluido en la información del json.
        /// </summary>
        /// <param name="control">Información del control.</param>
        /// <param name="token">Token que describe el control.</param>
        /// <returns>Objeto FormControl apropiado.</returns>
        private FormControl CreateFormControl(ControlInfo control, JToken token)
        {
            if (control.Tag == "GRID")
            {
                return token.ToObject<GridControl>();
            }
            else if (control.Tag == "CAROUSEL")
            {
                return token.ToObject<CarouselControl>();
            }
            else if (control.Tag == "MULTIPOINTMAP")
            {
                return token.ToObject<MultiPointMap>();
            }
            else
            {
                return token.ToObject<FormControl>();
            }
        }

        //=====================================================================
        /// <summary>
        /// Crea un objeto FormControl vacío apropiado de acuerdo al Control dado.
        /// </summary>
        /// <param name="control">Información del control.</param>
        /// <returns>Objeto FormControl apropiado.</returns>
        private FormControl CreateFormControl(ControlInfo control)
        {
            if (control.Tag == "GRID")
            {
                return new GridControl();
            }
            else if (control.Tag == "CAROUSEL")
            {
                return new CarouselControl();
            }
            else
            {
                return new FormControl();
            }
        }
        //=====================================================================
        /// <summary>
        /// Deserializa el objeto json de un control de formulario.
        /// </summary>
        /// <param name="jsonControl">json del control.</param>
        /// <returns>Control de formulario.</returns>
        public FormControl DeserializeFormControl(JObject jsonControl)
        {
            FormControl control = null; 
            //Deserializa el objeto Formcontrol incluido en el json. Este objeto es esencial, en él viene el numero 
            //del control que esta definido en el json
            FormControl tempControl = jsonControl.ToObject<FormControl>();
            // The JSON is read twice. The first pass, as a plain FormControl, only finds out which
            // Control it names. The second pass, through CreateFormControl, rebuilds it as the
            // subclass that Control's Tag selects, so grid, carousel and map properties are kept.
            control = this.CreateFormControl(tempControl.Control, jsonControl);
            return control;
        }
        //=====================================================================
        /// <summary>
        /// Deserializa el objeto json de la lista de controles del formulario.
        /// </summary>
        /// <param name="jsonControls">json del control.</param>
        /// <returns>Lista de controles de formulario.</returns>
        public List<FormControl> DeserializeFormControls(JArray jsonControls)
        {
            List<FormControl> controles = new List<FormControl>();
            foreach (JObject jControl in jsonControls)
            {
                FormControl control = this.DeserializeFormControl(jControl);
                controles.Add(control);
            }
            return controles;
        }
        //=====================================================================
        /// <summary>
        /// Crea la lista de FormControls a partir de un DataTable dado.
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <returns>Lista de FormControl</returns>
        private List<FormControl> GetControlsFromDataTable(DataTable dt)
        {
            List<FormControl> controles = new List<FormControl>();
            // The DataTable is round-tripped through JSON so each row binds to FormControl or one
            // of its subclasses by property name. Json.NET writes a DataTable as an array of
            // objects keyed by column name. This is the same ToObject path used for JSON sent by
            // the client.
            string json = JsonConvert.SerializeObject(dt);
            JEnumerable<JToken> jControls = JArray.Parse(json).Children();
            
            // _clientID counts from 1 in the order of the rows, which the callers sort by
            // TabOrder. Numbering restarts on every call, so ids are unique only within one
            // returned list. For example, three rows get 1, 2 and 3.
            int i = 0; //Identificador del control en el cliente
            foreach (JToken jControl in jControls)
            {
                i++;
                //Obtiene los datos del control del formulario
                FormControl formControl = jControl.ToObject<FormControl>();
                
                //Completa la información
                ControlService srv = new ControlService(this.SessionID, this.Connection, this.Transaction);
                ControlInfo control = srv.GetDetailFromCache(formControl.IdControl);

                // The subclass is chosen from the ControlInfo loaded from cache, not from anything
                // in the row. A wrong IdControl therefore changes which subclass is built, and
                // which cast below succeeds.
                FormControl completeControl = this.CreateFormControl(control, jControl);
                // The row only carries IdControl, so the full ControlInfo is attached here. The
                // tag tests below and the rendering methods read Control.Tag.
                completeControl.Control = control;

                //Carga la inforación del campo que esta controlando
                CampoService campoSrv = new CampoService(this.SessionID, this.Connection, this.Transaction);
                completeControl.Field = campoSrv.GetDetailFromCache(completeControl.IdCampo);

                //Carga las columnas para el grid
                if (completeControl.Control.Tag == "GRID")
                {
                    GridControl grid = (GridControl)completeControl; 
                    // LoadColumns queries by control.ID, so it has to run after ToObject has
                    // filled ID from the row.
                    LoadColumns(grid);
                }
                else if (completeControl.Control.Tag == "CAROUSEL")
                {
                    CarouselControl carousel = (CarouselControl)completeControl;
                    // The image field is always looked up. Title and legend are optional: an id of
                    // 0 or less leaves the property null. CreateCarouselField tests the same ids
                    // before it reads XmlTag.
                    carousel.ImageField = campoSrv.GetDetailFromCache(carousel.IdImageField);
                    if (carousel.IdTitleField > 0)
                        carousel.TitleField = campoSrv.GetDetailFromCache(carousel.IdTitleField);
                    if (carousel.IdLegendField > 0)
                        carousel.LegendField = campoSrv.GetDetailFromCache(carousel.IdLegendField);
                }
                else if (completeControl.Control.Tag == "MULTIPOINTMAP")
                {
                    MultiPointMap map = (MultiPointMap)completeControl;
                    map.LocationField = campoSrv.GetDetailFromCache(map.IdLocationField);
                    if (map.IdTitleField > 0)
                        map.TitleField = campoSrv.GetDetailFromCache(map.IdTitleField);
                    if (map.IdLegendField > 0)
                        map.LegendField = campoSrv.GetDetailFromCache(map.IdLegendField);
                    // IconIndex is used as a field id here and looked up like the other fields.
                    // The map control is only given an icon field when it is greater than 0.
                    if (map.IconIndex > 0)
                        map.IconIndexField = campoSrv.GetDetailFromCache(map.IconIndex);
                }

                //Asigna el identificador de cliente
                completeControl._clientID = i;

                controles.Add(completeControl);
            }

            return controles;
        }

        //=====================================================================
        /// <summary>
        /// Obtiene el id de control html que representa al control 'formControl', en el contenedor 'contenedor'
        /// </summary>
        /// <param name="contenedor">Información del contenedor.</param>
        /// <param name="formControl">Información del control de formulario.</param>
        /// <returns>Id que representa el control de formulario.</returns>
        private string GetFieldID(ContenedorInfo contenedor, FormControl formControl)
        {
            // The id and the formGroup name below have the same "field_<Identity>" form, so they
            // match for the same field.
            return "field_" + formControl.Field.Identity.ToString();
        }

        /// <summary>
        /// Obtiene el nombre de la variable en el formGroup que administra el control de formulario.
        /// </summary>
        /// <param name="formControl">Control del formulario.</param>
        /// <returns>Nombre de la variable en el formGroup que el control utiliza.</returns>
        private string GetFormControlName(FormControl formControl)
        {
            return "field_" + formControl.Field.Identity.ToString();
        }
        //=====================================================================
        /// <summary>
        /// Agrega un código al código existente aplicando el identado apropiado.
        /// </summary>
        /// <param name="identLevel">Nivel de identado.</param>
        /// <param name="code">Nuevo código.</param>
        /// <param name="script">Código existente.</param>
        private void AddCodeLine(int identLevel, string code, StringBuilder script)
        {
            // The tab count equals identLevel; zero or a negative value adds no indent.
            for (int i = 0; i < identLevel; i++)
            {
                script.Append("\t");
            }

            script.Append(code);
            script.Append("\r\n");

        }
        //=====================================================================
        /// <summary>
        /// Agrega el identado en base al nivel del nodo.
        /// </summary>
        /// <param name="nivel">Nivel de identado</param>
        /// <param name="html">Stringbuilder al que se le agrega el identado.</param>
        private void AgregarIdentacion(int nivel, StringBuilder html)
        {
            for (int i = 0; i < nivel; i++)
            {
                html.Append("\t");
            }
        }
        //=====================================================================
        /// <summary>
        /// Agrega las etiqueta html con el identado del nivel del contenedor.
        /// </summary>
        /// <param name="htmlTag">Etiqueta html.</param>
        /// <param name="nodo">Contenedor que tiene el nivel para el identado.</param>
        /// <param name="html">StringBuilder que se incrementa.</param>
        private void AgregarHtmlTag(string htmlTag, ContenedorInfo nodo, StringBuilder html)
        {
            AgregarIdentacion(nodo.Nivel, html);
            // Each tag is preceded by as many tabs as the container's Nivel and ends with CRLF.
            // The inner lines of a multi-line block are not indented.
            html.Append(htmlTag + "\r\n");
        }
        //=====================================================================
        /// <summary>
        /// Entrega la ruta en el modelo de datos del formulario de un campo dado.
        /// </summary>
        /// <param name="field">Campo.</param>
        /// <returns>La ruta en el modelo de datos del formulario de un campo dado.</returns>
        private string GetMemberPath(CampoInfo field)
        {
            //Especifica la ruta para hacer referencia al campo en el modelo de datos.
            if (field.MemberPath != string.Empty)
                return "model." + field.MemberPath + "." + field.XmlTag;
            else
                return "model." + field.XmlTag; 
        }

        /// <summary>
        /// Crea la sintaxis de binding para los campos en el formulario.
        /// </summary>
        /// <param name="field">Información del campo.</param>
        /// <returns>Sintaxis de binding del campo</returns>
        private string GetNgModelBinding(CampoInfo field)
        {
            //Especifica la ruta para hacer referencia al campo en el modelo de datos.
            string memberName = GetMemberPath(field);
            return "[(ngModel)]=\"" + memberName + "\" ";
        }

        /// <summary>
        /// Entrega el texto en formato de camello.
        /// </summary>
        /// <param name="phrase">Frase normal.</param>
        /// <returns>Frase o palabra en formato de camello.</returns>
        private string ToCammelCase(string phrase)
        {
            // Only the first character is lowered. For example, "IdCliente" becomes "idCliente".
            // Null and empty strings are returned unchanged.
            if (phrase != null && phrase.Length > 0)
            {
                return phrase[0].ToString().ToLower() + phrase.Substring(1);
            }
            else
                return phrase;
        }

        /// <summary>
        /// Entrega el texto como literal de cadena dentro de un binding de la plantilla.
        /// </summary>
        /// <param name="text">Texto.</param>
        /// <returns>Texto apto para ir entre comillas simples en un atributo.</returns>
        private string ToTemplateLiteral(string text)
        {
            if (text == null)
                return text;
            string literal = text.Replace("\\", "\\\\").Replace("'", "\\'");
            return WebUtility.HtmlEncode(literal);
        }
        //=====================================================================
        /// <summary>
        /// Carga los controles del contenedor.
        /// </summary>
        /// <param name="contenedor">Contenedor</param>
        private void LoadControls(ContenedorInfo contenedor)
        {
            try
            {
                FunctionSQL fsc = new FunctionSQL("Bpm", "fxContenedorCampos", this.Connection, Transaction);
                fsc.Parameters.Add("@IdContenedor", DbType.Int32).Value = contenedor.Identity;
                fsc.SortExpression = "TabOrder";
                DataTable dt = fsc.GetTable("Campos");
                contenedor.Controles = this.GetControlsFromDataTable(dt);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al cargar los controles del contenedor: " + contenedor.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Carga los controles del formulario.
        /// </summary>
        /// <param name="idFormulario">Id del formulario.</param>
        public List<FormControl> LoadControls(int idFormulario)
        {
            List<FormControl> controles = null;

            try
            {
                FunctionSQL fsc = new FunctionSQL("Bpm", "fxFormularioControles", this.Connection, Transaction);
                fsc.Parameters.Add("@IdFormulario", DbType.Int32).Value = idFormulario;
                fsc.SortExpression = "TabOrder";
                DataTable dt = fsc.GetTable();
                controles = this.GetControlsFromDataTable(dt); 
            }
            catch (Exception ex)
            {
                throw new Exception("Error al cargar los controles del formulario: " + idFormulario, ex);
            }

            return controles;
        }
        //=====================================================================
        /// <summary>
        /// Carga los contenedores y todos sus subnodos
        /// </summary>
        /// <param name="idFormulario">Id del formulario.</param>
        /// <param name="idPadre">Id del contenedor.</param>
        /// <param name="loadControls">Indica si se cargaran los controles del contenedor.</param>
        private List<ContainerNode> LoadChildContainers(int idFormulario, int idPadre, bool loadControls)
        {
            try
            {
                List<ContainerNode> contenedores = new List<ContainerNode>();
                ContenedorService srv = new ContenedorService(this.SessionID, this.Connection, this.Transaction);
                // idPadre 0 selects the containers that have no parent; the recursion then walks
                // the tree depth-first.
                DataTable dtContenedores = srv.LoadChildrenByForm(idFormulario, idPadre);

                foreach (DataRow drContenedor in dtContenedores.Rows)
                {
                    ContainerNode cNode = new ContainerNode();

                    //Carga los datos de contenedor
                    cNode.Info = new ContenedorInfo();
                    srv.GetDetail((int)drContenedor["Identity"], cNode.Info, false);
                    
                   
                    //Carga los contenedores hijos
                    cNode.Children = this.LoadChildContainers(idFormulario, cNode.Info.Identity, loadControls);

                    //Carga los controles del contenedor
                    if(loadControls)
                        LoadControls(cNode.Info);

                    contenedores.Add(cNode);
                }

                return contenedores;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información de los contenedores. Formulario:" + idFormulario.ToString() + ", Contenedor Padre: " + idPadre.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Obtiene la lista de todos los contenedores que contiene el formulario.
        /// </summary>
        /// <param name="idFormulario"></param>
        /// <returns></returns>
        public List<ContainerNode> LoadContainers(int idFormulario)
        {
            List<ContainerNode> contenedores = null;

            try
            {
                // Controls are not loaded here. Use the overload with loadControls to get them, as
                // LoadHtmlUI and LoadJsonUI do.
                contenedores = LoadChildContainers(idFormulario, 0, false);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los contenedores de la forma.", ex);
            }

            return contenedores;

        }
        //=====================================================================
        /// <summary>
        /// Obtiene la lista de todos los contenedores que contiene el formulario.
        /// </summary>
        /// <param name="idFormulario"></param>
        /// <returns></returns>
        public List<ContainerNode> LoadContainers(int idFormulario, bool loadControls)
        {
            List<ContainerNode> contenedores = null;

            try
            {
                contenedores = LoadChildContainers(idFormulario, 0, loadControls);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar los contenedores de la forma.", ex);
            }

            return contenedores;

        }
        //=====================================================================
        /// <summary>
        /// Deserializa la estructura de contenedores enviada por el cliente.
        /// </summary>
        /// <param name="jsonArray">Estructura de contenedores serializada.</param>
        /// <returns>Contenedores deserializados.</returns>
        private List<ContainerNode> DeserializeContainers(JArray jsonArray)
        {
            List<ContainerNode> contenedores = new List<ContainerNode>(); //todos los contenedores del primer nivel
            
            foreach(JToken jToken in jsonArray)
            {
                ContainerNode container = new ContainerNode();
                // Each element must be an object with both "ContainerInfo" and "Children". If
                // either is missing, the indexer yields null and the ToString call throws. The
                // public overload wraps that in a BusinessException.
                JObject jContainer = JObject.Parse(jToken.ToString());

                //Carga la información del contenedor
                ContenedorService contenedorSrv = new ContenedorService(this.SessionID, this.Connection, this.Transaction);
                string jsonInfo = jContainer["ContainerInfo"].ToString();
                container.Info = contenedorSrv.Create(jsonInfo);

                //Carga subcontenedores recursivamente
                string jsonChildren = jContainer["Children"].ToString();
                JArray jsonChildrenArray = JArray.Parse(jsonChildren);
                
                // An empty "Children" array ends the recursion for this branch.
                container.Children = DeserializeContainers(jsonChildrenArray);

                contenedores.Add(container);
            }
       
            return contenedores;
        }

        //=====================================================================
        /// <summary>
        /// Deserializa la estructura de contenedores enviada por el cliente.
        /// </summary>
        /// <param name="json">Estructura de contenedores serializada.</param>
        /// <returns>Contenedores deserializados.</returns>
        public List<ContainerNode> DeserializeContainers(string json)
        {
           
            try
            {
                JArray jsonArray = JArray.Parse(json);

                List<ContainerNode> contenedores = this.DeserializeContainers(jsonArray);
                return contenedores;
               
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al deserializar la estructura de contenedores.", ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Guardar la estructura y configuración de los contenedores.
        /// </summary>
        /// <param name="idFormulario">Id del formulario.</param>
        /// <param name="contenedores">Lista de contenedores.</param>
        /// <param name="idParent">Contenedor padre.</param>
        private void SaveContainers(int idFormulario, List<ContainerNode> contenedores, int idParent)
        {
            foreach (ContainerNode contenedor in contenedores)
            {
                ContenedorService srv = new ContenedorService(this.SessionID, this.Connection, this.Transaction);
                // Form and parent are overwritten on every node, so the nesting sent by the client
                // decides the stored hierarchy. Top-level nodes get parent 0.
                contenedor.Info.IdFormulario = idFormulario;
                contenedor.Info.IdPadre = idParent;
                // Info is replaced by the result of Update. Its Identity, which is new for a new
                // container, is then passed as the parent id of its children.
                contenedor.Info = srv.Update(contenedor.Info);

                if (contenedor.Children.Count > 0)
                    SaveContainers(idFormulario, contenedor.Children, contenedor.Info.Identity);

            }

        }
        //=====================================================================
        /// <summary>
        /// Guardar la estructura y configuración de los contenedores.
        /// </summary>
        /// <param name="idFormulario">Id del formulario.</param>
        /// <param name="eliminados">Id de los contenedores eliminados.</param>
        /// <param name="contenedores">Lista de contenedores.</param>
        public void SaveContainers(int idFormulario, List<ContainerNode> contenedores, List<int> eliminados)
        {
            try
            {
                //Elimina los contenedores
                foreach (int id in eliminados)
                {
                    ContenedorService srv = new ContenedorService(this.SessionID, this.Connection, this.Transaction);
                    srv.Delete(id);
                }

                // The recursion starts at parent 0, the same value LoadChildContainers uses for
                // the top level.
                SaveContainers(idFormulario, contenedores, 0); //Guarda los contenedores padres e invoca de manera recursiva para guardar a los hijos.

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar la información de los contenedores de la forma.", ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Determina si el campo de formulario ya existe.
        /// </summary>
        /// <param name="idFormularioCampo">Id del formulario campo</param>
        /// <param name="idFormulario">Id del formulario.</param>
        /// <param name="idCampo">Identificador del campo.</param>
        /// <returns>Indica si el campo existe.</returns>
        private bool ExistsField(int idFormularioCampo, int idFormulario, int idCampo)
        {
            try
            {
                FunctionSQL fs = new FunctionSQL("Bpm", "fxFormularioCampoExists", this.Connection, Transaction);
                fs.Parameters.Add("@IdFormularioCampo", DbType.Int32).Value = idFormularioCampo;
                fs.Parameters.Add("@IdFormulario", DbType.Int32).Value = idFormulario;
                fs.Parameters.Add("@IdCampo", DbType.Int32).Value = idCampo;
                
                // The scalar is cast straight to bool. Any other type, including DBNull, throws,
                // and the exception is rewrapped below.
                return (bool)fs.GetScalar();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al determinar la existencia del control", ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Guarda un campo de formulario.
        /// </summary>
        /// <param name="idFormulario">Id del formulario.</param>
        /// <param name="control">Control del formulario.</param>
        /// <returns>Identificador del nuevo control.</returns>
        public int SaveControl(int idFormulario, FormControl control)
        {
            try
            {
                int ret = control.ID;

                //Verifica que el campo no se duplique en el formulario
                if(ExistsField(control.ID, idFormulario, control.IdCampo))
                {
                    throw new BusinessException("El campo " + control.Field.NamedPath + " se encuentra duplicado en el formulario.");
                }

                StoredProcedure sp = new StoredProcedure("bpm", "FormularioCamposUPD", this.Connection, Transaction);
                // This parameter is InputOutput. The value the procedure leaves in it after
                // Execute is what this method returns, not the incoming control.ID.
                sp.Parameters.Add("@IdFormularioCampo", DbType.Int32, ParameterDirection.InputOutput).Value = control.ID;
                sp.Parameters.Add("@IdFormulario", DbType.Int32).Value = idFormulario;
                sp.Parameters.Add("@IdCampo", DbType.Int32).Value = control.IdCampo;
                sp.Parameters.Add("@IdContenedor", DbType.Int32).Value = control.IdContenedor;
                sp.Parameters.Add("@IdControl", DbType.Int32).Value = control.IdControl;
                sp.Parameters.Add("@SoloLectura", DbType.Boolean).Value = control.ReadOnly;
                sp.Parameters.Add("@TabOrder", DbType.Int32).Value = control.TabOrder;
                sp.Parameters.Add("@IdChildForm", DbType.Int32).Value = control.IdChildForm;
                sp.Parameters.Add("@Ancho", DbType.Int32).Value = control.Width;
                sp.Parameters.Add("@Alto", DbType.Int32).Value = control.Height;
                sp.Parameters.Add("@ColIndex", DbType.Int32).Value = control.ColIndex;
                sp.Parameters.Add("@Formato", DbType.String).Value = control.Formato;
                
                // Every carousel and map parameter is always sent, defaulting to 0, so the
                // procedure receives the same parameter list for every tag. Only the matching tag
                // overwrites them. Title and legend are shared by carousel and map.
                sp.Parameters.Add("@IdTitleField", DbType.Int32).Value = 0;
                sp.Parameters.Add("@IdLegendField", DbType.Int32).Value = 0;
                sp.Parameters.Add("@IdImageField", DbType.Int32).Value = 0;

                sp.Parameters.Add("@IdLocationField", DbType.Int32).Value = 0;
                sp.Parameters.Add("@IconIndex", DbType.Int32).Value = 0;
                  
                if (control.Control.Tag == "CAROUSEL")
                {
                    CarouselControl cc = (CarouselControl)control;
                    sp.Parameters["@IdTitleField"].Value = cc.IdTitleField;
                    sp.Parameters["@IdLegendField"].Value = cc.IdLegendField;
                    sp.Parameters["@IdImageField"].Value = cc.IdImageField;
                }

                if (control.Control.Tag == "MULTIPOINTMAP")
                {
                    MultiPointMap mp = (MultiPointMap)control;
                    sp.Parameters["@IdLocationField"].Value = mp.IdLocationField;
                    sp.Parameters["@IconIndex"].Value = mp.IconIndex;
                    sp.Parameters["@IdTitleField"].Value = mp.IdTitleField;
                    sp.Parameters["@IdLegendField"].Value = mp.IdLegendField;
                }
                

                sp.Execute();

                // Grid columns are written after the control row has been executed. They are keyed
                // by form, container and field, not by the returned id.
                if (control.Control.Tag == "GRID")
                {                   
                    GridControl grid = (GridControl)control;
                    //Agrega, actualiza o elimina las columnas del grid.
                    this.UpdateColumns(idFormulario, grid);
                }
                
                // This is read after UpdateColumns. A failure while saving columns therefore
                // leaves no id returned, and the whole call is rethrown as a BusinessException.
                ret = (int)sp.Parameters["@IdFormularioCampo"].Value;
                return ret;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los datos del campo de formulario: " + control.Field.NamedPath, ex);
            }
            
        }
        //=====================================================================
        /// <summary>
        /// Guarda la lista de controles del formulario.
        /// </summary>
        /// <param name="idFormulario">Id del formulario</param>
        /// <param name="controls">Controles del formulario.</param>
        public List<FormControl> SaveControls(int idFormulario, List<FormControl> controls)
        {
            try
            {
                //Elimina los controles marcados como eliminados
                controls.FindAll((FormControl c) => (c.State == "DELETED" && c.ID > 0))
                             .ForEach((FormControl c) =>
                             {
                                 this.DeleteControl(c.ID);
                             });

                //Agrega o actualiza los controles
                int TabIndex = 0;
                controls.FindAll((FormControl c) => (c.State != "DELETED"))
                             .ForEach((FormControl c) =>
                             {
                                 
                                 TabIndex++;
                                 bool changed = c.State == "ADDED" || c.State == "MODIFIED" || c.TabOrder != TabIndex;
                                 c.TabOrder = TabIndex;

                                 if (changed)
                                     this.SaveControl(idFormulario, c);
                             });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los controles del formulario.", ex);
            }

            // The reload sits outside the try, so the caller gets what the database now holds,
            // with fresh ids and client ids, rather than the list it sent.
            List<FormControl> ret = this.LoadControls(idFormulario);

            return ret;
        }
        //=====================================================================
        /// <summary>
        /// Carga un control a partir de un ID
        /// </summary>
        /// <param name="idFormControl">Id del control</param>
        /// <returns>Control</returns>
        public  FormControl LoadControl(int idFormControl)
        {
            try
            {
                FunctionSQL fs = new FunctionSQL("Bpm", "fxFormControlSEL", this.Connection, Transaction);
                fs.Parameters.Add("@IdFormularioCampo", DbType.Int32).Value = idFormControl;
                DataTable dt = fs.GetTable();
                List<FormControl> controles = this.GetControlsFromDataTable(dt);
                if (controles.Count > 0)
                {
                    return controles[0];
                }
                else
                {
                    throw new BusinessException("No existe el control especificado.");
                }

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información del control", ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Elimina un campo del formulario
        /// </summary>
        /// <param name="id">Id del campo.</param>
        public void DeleteControl(int id)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("bpm", "FormulariosCamposDEL", this.Connection, Transaction);
                sp.Parameters.Add("ID", DbType.Int32).Value = id;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al eliminar el campo de formulario ", ex);
            }

        }


        //=====================================================================
        /// <summary>
        /// Carga las columnas de un control de formulario tipo grid.
        /// </summary>
        /// <param name="control">Grid a cargar.</param>
        public void LoadColumns(GridControl control)
        {
            FunctionSQL fs = new FunctionSQL("Bpm", "fxFormControlColumnsSEL", this.Connection, Transaction);
            fs.Parameters.Add("@IdFormularioCampo", DbType.Int32).Value = control.ID;
            fs.SortExpression = "ColumnOrder";
            
            DataTable dt = fs.GetTable();
            int i = 0; //Identificador de la columna en el cliente
            foreach (DataRow row in dt.Rows)
            {
                i++;
                GridColumn col = new GridColumn();
                // These are direct casts. A DBNull in any of these columns throws
                // InvalidCastException. Columns read through ToString become an empty string
                // instead.
                col.ID = (int)row["ID"];
                col.IdCampo = (int)row["IdColumnField"];
                col.Header = row["ColumnHeader"].ToString();
                col.Width = (int)row["ColumnWidth"];
                col.Format = row["FormatString"].ToString();
                col.Type = (int)row["ColumnType"];
                col.ReadOnly = (bool)row["ReadOnly"];
                col.HorizontalAlignment = row["HorizontalAlignment"].ToString();
                col.OptionsMember = (string)row["OptionsMember"];
                col.OptionsText = (string)row["OptionsText"];
                col.OptionsValue = (string)row["OptionsValue"];
                col.Order = (int)row["ColumnOrder"];
                col._clientID = i;

                control.Columns.Add(col);
            }

            // Fields are resolved after every row has been read, each one from the CampoService
            // cache.
            control.Columns.ForEach((GridColumn col) =>
            {
                CampoService campoSrv = new CampoService(this.SessionID, this.Connection, this.Transaction);
                col.Field = campoSrv.GetDetailFromCache(col.IdCampo);
            });
        }

        //=====================================================================
        /// <summary>
        /// Deserializa una columna de un control de formulario. 
        /// </summary>
        /// <param name="json">Json de una columna de un control de formulario</param>
        /// <returns>Columna de un control.</returns>
        public GridColumn DeserializeColumn(string json)
        {
            try
            {
                //Deserializa el objeto GridColumn 
                GridColumn column = JsonConvert.DeserializeObject<GridColumn>(json);

                //Termina el resto de propiedades
                JObject jColumn = JObject.Parse(json);
                // These properties have different JSON names from the GridColumn members, so they
                // are copied by hand after the automatic pass. Int and bool casts throw if the key
                // is missing.
                column.Header = (string)jColumn["ColumnHeader"];
                column.Width = (int)jColumn["ColumnWidth"];
                column.Format = (string)jColumn["FormatString"];
                column.Type = (int)jColumn["ColumnType"];
                column.ReadOnly = (bool)jColumn["ReadOnly"];
                column.HorizontalAlignment = (string)jColumn["HorizontalAlignment"];
                column.OptionsMember = (string)jColumn["OptionsMember"];
                column.OptionsText = (string)jColumn["OptionsText"];
                column.OptionsValue = (string)jColumn["OptionsValue"];

                //Deserializa el campo
                CampoService campoSrv = new CampoService(this.SessionID);
                // This CampoService has no connection or transaction; only Create is used on it.
                column.Field = campoSrv.Create(jColumn["Field"].ToString());

                return column;
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al crear objeto JSON.", ex);
            }
        }

        //=====================================================================
        /// <summary>
        /// Actualiza la información de las columnas de un control de tipo grid.
        /// </summary>
        /// <param name="idFormulario">Id del formulario</param>
        /// <param name="grid">Control grid</param>
        private void UpdateColumns(int idFormulario, GridControl grid)
        {
            //Elimina las columnas
            grid.Columns.FindAll((GridColumn c) => (c.State == "DELETED" && c.ID > 0))
                         .ForEach((GridColumn c) =>
                         {
                             this.DeleteColumn(idFormulario, grid.IdContenedor, grid.IdCampo, c.IdCampo);
                         });

            //Actualiza las columnas
            int ColOrder = 0;
            grid.Columns.FindAll((GridColumn c) => (c.State != "DELETED"))
                         .ForEach((GridColumn c) =>
                         {
                            ColOrder ++;
                            bool changed = c.State == "MODIFIED" || c.State == "ADDED" || c.Order != ColOrder;
                            c.Order = ColOrder;
                             if (changed)
                                 this.SaveColumn(idFormulario, grid.IdContenedor, grid.IdCampo, c);
                         });
        }
        //=====================================================================
        /// <summary>
        /// Guarda una columna del control grid del formulario.
        /// </summary>
        /// <param name="idFormulario">Id del formulario.</param>
        /// <param name="idContenedor">Id del contenedor.</param>
        /// <param name="idCampo">Id del campo.</param>
        /// <param name="column">Columna del grid.</param>
        public void SaveColumn(int idFormulario, int idContenedor, int idCampo, GridColumn column)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("bpm", "FormulariosGridsUPD", this.Connection, Transaction);
                sp.Parameters.Add("@IdFormulario", DbType.Int32).Value = idFormulario;
                sp.Parameters.Add("@IdCampo", DbType.Int32).Value = idCampo;
                sp.Parameters.Add("@IdContenedor", DbType.Int32).Value = idContenedor;
                sp.Parameters.Add("@IdColumnField", DbType.Int32).Value = column.Field.Identity;
                sp.Parameters.Add("@ColumnHeader", DbType.String).Value = column.Header;
                sp.Parameters.Add("@ColumnWidth", DbType.Int32).Value = column.Width;
                sp.Parameters.Add("@FormatString", DbType.String).Value = column.Format;
                sp.Parameters.Add("@ColumnType", DbType.Int32).Value = column.Type;
                sp.Parameters.Add("@ReadOnly", DbType.Boolean).Value = column.ReadOnly;
                sp.Parameters.Add("@HorizontalAlignment", DbType.String).Value = column.HorizontalAlignment;
                sp.Parameters.Add("@OptionsMember", DbType.String).Value = column.OptionsMember;
                sp.Parameters.Add("@OptionsText", DbType.String).Value = column.OptionsText;
                sp.Parameters.Add("@OptionsValue", DbType.String).Value = column.OptionsValue;
                sp.Parameters.Add("@ColumnOrder", DbType.Int32).Value = column.Order;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al guardar los datos del campo de formulario ", ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Elimina la columna del control de un formulario.
        /// </summary>
        /// <param name="idFormulario">Id del formulario.</param>
        /// <param name="idContenedor">Id del contenedor.</param>
        /// <param name="idCampo">Id del campo.</param>
        /// <param name="idColumnaField">Id del field de la columna.</param>
        public void DeleteColumn(int idFormulario, int idContenedor, int idCampo, int idColumnaField)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("bpm", "FormulariosGridsDEL", this.Connection, Transaction);
                sp.Parameters.Add("@IdFormulario", DbType.Int32).Value = idFormulario;
                sp.Parameters.Add("@IdContenedor", DbType.Int32).Value = idContenedor;
                sp.Parameters.Add("@IdCampo", DbType.Int32).Value = idCampo;
                sp.Parameters.Add("@IdColumnField", DbType.Int32).Value = idColumnaField;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al eliminar la columna del control grid del formulario ", ex);
            }

        }

		#endregion

		#region Métodos para creación de interfase

		
        //=====================================================================
        /// <summary>
        /// Crea el apertura de un acordeon.
        /// </summary>
        /// <param name="nodo">Contenedor</param>
        /// <param name="html">Html en el cual se insertara el código.</param>
        private void CrearAcordeonPageOpen(ContenedorInfo nodo, StringBuilder html)
        {
            this.AgregarHtmlTag("<accordion-group heading=\"" + WebUtility.HtmlEncode(nodo.Nombre) + "\">", nodo, html);
            this.AgregarHtmlTag("<div class=\"row\">", nodo, html);
        }
        //=====================================================================
        /// <summary>
        /// Crea el cierre del acordeon.
        /// </summary>
        /// <param name="nodo">Contenedor</param>
        /// <param name="html">Html en el cual se cerrara el acordeon.</param>
        private void CrearAcordeonPageClose(ContenedorInfo nodo, StringBuilder html)
        {
            this.AgregarHtmlTag("</div>", nodo, html);
            this.AgregarHtmlTag("</accordion-group>", nodo, html);
        }
        //=====================================================================
        /// <summary>
        /// Crea la apertura del Tab.
        /// </summary>
        /// <param name="nodo">Nodo.</param>
        /// <param name="html">Stringuilder con el html</param>
        private void CrearTabPageOpen(ContenedorInfo nodo, StringBuilder html)
        {

            this.AgregarHtmlTag("<tab heading=\"" + WebUtility.HtmlEncode(nodo.Nombre) + "\" (select)=\"onTabPageSelected($event)\" >", nodo, html);
            this.AgregarHtmlTag("<div class=\"row\">", nodo, html);
        }
        //=====================================================================
        /// <summary>
        /// Crea el cierre de la pestaña.
        /// </summary>
        /// <param name="nodo">Nodo</param>
        /// <param name="html">Stringbuilder con el código.</param>
        private void CrearTabPageClose(ContenedorInfo nodo, StringBuilder html)
        {
            this.AgregarHtmlTag("</div>", nodo, html);
            this.AgregarHtmlTag("</tab>", nodo, html);
        }
        //=====================================================================
        /// <summary>
        /// Crea la apertura de un contenedor tipo groupbox
        /// </summary>
        /// <param name="nodo">Nodo.</param>
        /// <param name="html">Stringbuilder con el html</param>
        private void CrearGroupBoxOpen(ContenedorInfo nodo, StringBuilder html)
        {

            this.AgregarHtmlTag("<az-panel [header]=\"'" + this.ToTemplateLiteral(nodo.Nombre) + "'\">", nodo, html);
            this.AgregarHtmlTag("<div class=\"row\">", nodo, html);
        }
        //=====================================================================
        /// <summary>
        /// Crea el cierre del contenedor tipo groupbox.
        /// </summary>
        /// <param name="nodo">Nodo</param>
        /// <param name="html">Stringbuilder con el código.</param>
        private void CrearGroupBoxClose(ContenedorInfo nodo, StringBuilder html)
        {
            this.AgregarHtmlTag("</div>", nodo, html);
            this.AgregarHtmlTag("</az-panel>", nodo, html);
        }
        //=====================================================================
        /// <summary>
        /// Crea los contenedores del nivel actual de manera recursiva, 
        /// </summary>
        /// <param name="contenedores">Contenedores del nivel actual.</param>
        /// <param name="html">Html existente.</param>
        private void CreateChildContainers(List<ContainerNode> contenedores, StringBuilder html)
        {
            foreach (ContainerNode contenedor in contenedores)
            {
                //Si es una contenedor
                if (contenedor.Info.Tipo == "C")
                {

                    // The "A" and "T" checks are separate ifs, not else-if. A value matching
                    // neither emits nothing, and the node's children are skipped too.
                    if (contenedor.Info.TipoContenedor == "A")
                    {

                        this.AgregarHtmlTag("<accordion>", contenedor.Info, html);
                        CreateChildContainers(contenedor.Children, html);
                        this.AgregarHtmlTag("</accordion>", contenedor.Info, html);
                    }

                    if (contenedor.Info.TipoContenedor == "T")
                    {
                        this.AgregarHtmlTag("<tabset>", contenedor.Info, html);
                        CreateChildContainers(contenedor.Children, html);
                        this.AgregarHtmlTag("</tabset>", contenedor.Info, html);
                    }
                }
                else if (contenedor.Info.Tipo == "S") //Si es un subcontenedor
                {


                    if (contenedor.Info.TipoSeccion == "A")
                    {
                        this.CrearAcordeonPageOpen(contenedor.Info, html);
                        CreateFields(contenedor.Info, html); //Crea los controles del contenedor.

                        //Procesa los contenedores hijos
                        CreateChildContainers(contenedor.Children, html);

                        this.CrearAcordeonPageClose(contenedor.Info, html);
                    }

                    if (contenedor.Info.TipoSeccion == "T")
                    {
                        this.CrearTabPageOpen(contenedor.Info, html);
                        CreateFields(contenedor.Info, html); //Crea los controles del contenedor.


                        //Procesa los contenedores hijos
                        this.CreateChildContainers(contenedor.Children, html);

                        this.CrearTabPageClose(contenedor.Info, html);
                    }

                    if (contenedor.Info.TipoSeccion == "G")
                    {
                        this.CrearGroupBoxOpen(contenedor.Info, html);
                        CreateFields(contenedor.Info, html); //Crea los controles del contenedor.

                        //Procesa los contenedores hijos
                        this.CreateChildContainers(contenedor.Children, html);

                        this.CrearGroupBoxClose(contenedor.Info, html);
                    }
                }
            }
        }
        //=====================================================================
        /// <summary>
        /// Crea la sintaxis html de los contenedores de controles y los campos que contienen.
        /// </summary>
        /// <param name="contenedores">Lista de contenedores al mismo nivel.</param>
        /// <param name="html">Stringbuilde que recibira las etiquetas html.</param>
        private void CreateContainers(List<ContainerNode> contenedores, StringBuilder html)
        {
            try
            {   
                //Crea los contenedores y sus campos.
                this.CreateChildContainers(contenedores, html);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear los contenedores del formulario", ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Encierra la etiqueta con una columna apropiada.
        /// </summary>
        /// <param name="contenedor">Contenedor del control.</param>
        /// <param name="formControl">Control de formulario.</param>
        /// <param name="content">Contenido existente.</param>
        /// <returns></returns>
        private string WrapWithColumn(ContenedorInfo contenedor, FormControl formControl, string content)
        {
            string colClass = "col-12";
            // The class always starts at col-12. One-column containers add col-lg-10 col-xl-8. In
            // two and three columns, Width picks the share: for example, Width 2 in three columns
            // gives "col-12 col-md-6 col-lg-8". Any other Width stays at full row width.
            if (contenedor.Columnas == 1)
                colClass += " col-lg-10 col-xl-8";
            else if (contenedor.Columnas == 2)
            {
                if (formControl.Width == 1)
                    colClass += " col-md-6";
                
            }
            else if (contenedor.Columnas == 3)
            {
                if (formControl.Width == 1)
                    colClass += " col-md-6 col-lg-4";
                else if (formControl.Width == 2)
                    colClass += " col-md-6 col-lg-8";

            }

            string dependencia = "";

            // Correlated fields are wrapped in *ngIf on correlaciones, keyed by the same
            // "field_<id>" name used for form controls, so the client shows them only when that
            // entry is truthy.
            if (formControl.Field.CampoCorrelacion > 0)
               dependencia = "*ngIf=\"correlaciones['field_" + formControl.Field.Identity.ToString() + "']\"";
            return "<div " + dependencia + " class=\""+colClass+"\">\r\n" + content + "\r\n</div>";
        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de etiqueta del campo.
        /// </summary>
        /// <param name="contenedor">Contenedor</param>
        /// <param name="formControl">Control de formulario.</param>
        /// <param name="html">Sintaxis html.</param>
        /// <param name="htmlControl">Sintaxis html del control.</param>
        private void CreateFormField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html, string htmlControl)
        {
            // The label sits inside single quotes within an Angular binding, so it is passed as a
            // string literal.
            string FieldHtml = "<miratix-form-field [label]=\"'" + this.ToTemplateLiteral(formControl.Field.Etiqueta) + "'\"> \r\n";
            FieldHtml += "\t" + htmlControl + "\r\n";
            FieldHtml += "</miratix-form-field>";
            FieldHtml = this.WrapWithColumn(contenedor, formControl, FieldHtml);
            this.AgregarHtmlTag(FieldHtml, contenedor, html);

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control genérico de etiqueta.
        /// </summary>
        /// <param name="contenedor">Contenedor.</param>
        /// <param name="formControl">Control dle formulario.</param>
        /// <param name="html">Html existente.</param>
        private void CreateLabel(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            string text = WebUtility.HtmlEncode(formControl.Field.Etiqueta);
            string ControlHtml = "<label class=\"control-label\">" + text + "</label>";
            this.AgregarHtmlTag(ControlHtml, contenedor, html);
        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de etiqueta.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateLabelField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Crea la etiqueta                 
                this.CreateLabel(contenedor, formControl, html);
                this.AgregarHtmlTag("<az-label></az-label>", contenedor, html);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear etiqueta para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }
    
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control selector.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateSelectorField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {

        }

        //=====================================================================
        /// <summary>
        /// Crear la columna de eliminación de regitros de "Grid"
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control grid del formulario.</param>
        private string CreateGridDeleteButton(ContenedorInfo contenedor, GridControl formControl)
        {
            // This is a fixed 60 px read-only column. Its button passes the row item, the
            // collection field id and the MemberPath to the client handler. The edit column below
            // has the same layout.
            string html = "<wj-flex-grid-column [header]=\"''\" [width]=\"60\" [isReadOnly]=\"true\">\r\n";
            html += "\t <ng-template wjFlexGridCellTemplate [cellType]=\"'Cell'\" let-cell=\"cell\">\r\n";
            html += "\t\t <button type=\"button\" class=\"btn btn-default\" (click)=\"onDeleteCollectionItem(cell.item, " + formControl.Field.Identity.ToString() + ", '" + formControl.Field.MemberPath + "')\">\r\n";
            html += "\t\t\t <span class=\"glyphicon glyphicon-trash\"></span>\r\n";
            html += "\t\t </button>\r\n";
            html += "\t </ng-template>\r\n";
            html += "</wj-flex-grid-column>\r\n";
            return html;

        }
        //=====================================================================
        /// <summary>
        /// Crear la columna de edición de regitros de "Grid"
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control grid del formulario.</param>
        private string CreateGridEditButton(ContenedorInfo contenedor, GridControl formControl)
        {
            string html = "<wj-flex-grid-column [header]=\"''\" [width]=\"60\" [isReadOnly]=\"true\">\r\n";
            html += "\t <ng-template wjFlexGridCellTemplate [cellType]=\"'Cell'\" let-cell=\"cell\">\r\n";
            html += "\t\t <button type=\"button\" class=\"btn btn-default\" (click)=\"onEditCollectionItem(cell.item, " + formControl.Field.Identity.ToString() + ", '" + formControl.Field.MemberPath + "')\">\r\n";
            html += "\t\t\t <span class=\"glyphicon glyphicon-pencil\"></span>\r\n";
            html += "\t\t </button>\r\n";
            html += "\t </ng-template>\r\n";
            html += "</wj-flex-grid-column>\r\n";
            return html;

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de grid.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control grid del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateGridField(ContenedorInfo contenedor, GridControl formControl, StringBuilder html)
        {
            try
            {
                // The height defaults to 500 px whenever Height is 0 or negative.
                int alto = 500;
                if (formControl.Height > 0)
                    alto = formControl.Height;

                
                string ControlHtml = "<az-toolbar (buttonClick)=\"onCollectionToolbar($event, " + formControl.Field.Identity.ToString() + ", '" + formControl.Field.MemberPath + "')\">\r\n";
                ControlHtml += "\t <az-toolbar-button [name]=\"'ADD'\" [type]=\"'primary'\" [text]=\"'Nuevo'\" [toolTip]=\"'Agregar nuevo registro'\" [icon]=\"'glyphicon glyphicon-plus'\"></az-toolbar-button>\r\n";
                ControlHtml += "</az-toolbar>\r\n";

                // The grid binds directly to the collection at model.<MemberPath>, without the
                // XmlTag that GetMemberPath would add.
                ControlHtml += "<wj-flex-grid style=\"height: " + alto.ToString() + "px\" [itemsSource]=\"model." + formControl.Field.MemberPath + "\">\r\n";
                ControlHtml += this.CreateGridEditButton(contenedor, formControl);
                ControlHtml += this.CreateGridDeleteButton(contenedor, formControl);
               
                formControl.Columns.ForEach((GridColumn col) =>
                {
                    // The column width is written as a star size, so columns share the grid width
                    // in proportion. For example, widths 1 and 2 give one third and two thirds.
                    ControlHtml += "\t <wj-flex-grid-column [header]=\"'" + this.ToTemplateLiteral(col.Header) + "'\" [binding]=\"'" + col.Field.XmlTag + "'\" [width]=\"'" + col.Width.ToString() + "*'\" [isReadOnly]=\"" + col.ReadOnly.ToString().ToLower() + "\"></wj-flex-grid-column>\r\n";
                });
                ControlHtml += "</wj-flex-grid>\r\n";

                ControlHtml = this.WrapWithColumn(contenedor, formControl, ControlHtml);
                this.AgregarHtmlTag(ControlHtml, contenedor, html);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el grid para la colección: " + formControl.Field.NamedPath, ex);
            }
        }

        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de mapa de ubicaciones.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control de mapa del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateLocationsField(ContenedorInfo contenedor, MultiPointMap formControl, StringBuilder html)
        {
            try
            {
                int alto = 500;
                if (formControl.Height > 0)
                    alto = formControl.Height;

                string ControlHtml = "<az-toolbar (buttonClick)=\"onCollectionToolbar($event, " + formControl.Field.Identity.ToString() + ", '" + formControl.Field.MemberPath + "')\">\r\n";
                ControlHtml += "\t <az-toolbar-button [name]=\"'ADD'\" [type]=\"'primary'\" [text]=\"'Nuevo'\" [toolTip]=\"'Agregar nuevo registro'\" [icon]=\"'glyphicon glyphicon-plus'\"></az-toolbar-button>\r\n";
                ControlHtml += "</az-toolbar>\r\n";

                ControlHtml += "<miratix-locations [locations]=\"model." + formControl.Field.MemberPath + "\" ";
                ControlHtml += "(editingLocation)=\"onEditCollectionItem($event, " + formControl.Field.Identity.ToString() + ", '" + formControl.Field.MemberPath + "')\" ";
                ControlHtml += "(deletingLocation)=\"onDeleteCollectionItem($event, " + formControl.Field.Identity.ToString() + ", '" + formControl.Field.MemberPath + "')\" ";

                ControlHtml += "[locationField]=\"'" + formControl.LocationField.XmlTag + "'\" ";
                ControlHtml += "[mapIcons]=\"mapIcons\" ";
                ControlHtml += "[allowEdit] =\"true\" ";
                ControlHtml += "[allowDelete] =\"true\" ";
                // Optional inputs follow the same > 0 id tests that GetControlsFromDataTable uses
                // to decide whether these fields were loaded.
                if (formControl.IdTitleField > 0)
                    ControlHtml += "[titleField]=\"'" + formControl.TitleField.XmlTag + "'\" ";
                if (formControl.IdLegendField > 0)
                    ControlHtml += "[legendField]=\"'" + formControl.LegendField.XmlTag + "'\" ";
                if (formControl.IconIndex > 0)
                    ControlHtml += "[iconField]=\"'" + formControl.IconIndexField.XmlTag + "'\" ";
                ControlHtml += ">\r\n";
                ControlHtml += "</miratix-locations>\r\n";

                ControlHtml = this.WrapWithColumn(contenedor, formControl, ControlHtml);
                this.AgregarHtmlTag(ControlHtml, contenedor, html);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear la galería de imágenes para la colección: " + formControl.Field.NamedPath, ex);
            }
        }

        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de imagenes.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control carrusel del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateCarouselField(ContenedorInfo contenedor, CarouselControl formControl, StringBuilder html)
        {
            try
            {
                int alto = 500;

                if (formControl.Height > 0)
                    alto = formControl.Height;

                string ControlHtml = "<label>" + WebUtility.HtmlEncode(formControl.Field.Etiqueta) + ":</label><br>\r\n";
                ControlHtml += "<az-toolbar (buttonClick)=\"onCollectionToolbar($event, " + formControl.Field.Identity.ToString() + ", '" + formControl.Field.MemberPath + "')\">\r\n";
                ControlHtml += "\t <az-toolbar-button [name]=\"'ADD'\" [type]=\"'primary'\" [text]=\"'Nuevo'\" [toolTip]=\"'Agregar nuevo registro'\" [icon]=\"'glyphicon glyphicon-plus'\"></az-toolbar-button>\r\n";
                ControlHtml += "</az-toolbar>\r\n";

                ControlHtml += "<carousel>\r\n";
                ControlHtml += "\t <slide *ngFor=\"let slide of model." + formControl.Field.MemberPath + "; let index = index\">\r\n";
                // The slide image uses the inline content when it is present and falls back to
                // fileUri otherwise.
                ControlHtml += "\t\t <img [src]=\"slide." + formControl.ImageField.XmlTag + ".content ? slide." + formControl.ImageField.XmlTag + ".content : slide." + formControl.ImageField.XmlTag + ".fileUri\">\r\n";
                // The caption div is only emitted when there is a title or a legend, so an empty
                // caption box never appears.
                if (formControl.IdTitleField > 0 || formControl.IdLegendField > 0)
                {
                    ControlHtml += "\t\t <div class=\"carousel-caption\">\r\n";

                    if (formControl.IdTitleField > 0 )
                        ControlHtml += "\t\t\t <h4>{{slide." + formControl.TitleField.XmlTag + "}}</h4>\r\n";
                    if (formControl.IdLegendField > 0)
                        ControlHtml += "\t\t\t <p>{{slide." + formControl.LegendField.XmlTag + "}}</p>\r\n";
                    ControlHtml += "\t\t </div>\r\n";
                }
              
                ControlHtml += "\t </slide>\r\n";
                ControlHtml += "</carousel>\r\n";

                ControlHtml = this.WrapWithColumn(contenedor, formControl, ControlHtml);
                this.AgregarHtmlTag(ControlHtml, contenedor, html);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear la galería de imágenes para la colección: " + formControl.Field.NamedPath, ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control COMBOBOX.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateComboBoxField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);
                //Crea el combo.
                string ControlHtml = "<az-combobox formControlName=\"" + controlName + "\" ";
                // Enabled is the negation of ReadOnly, lowercased so it is emitted as a JavaScript
                // literal "true" or "false".
                ControlHtml += "[enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\" ";
                ControlHtml += "[items] =\"datasets.field_" + formControl.Field.Identity.ToString() + "\" ";
                ControlHtml += this.GetNgModelBinding(formControl.Field) + " ";
                // Value and display members are camel-cased so they match the client-side property
                // names of dataset rows.
                ControlHtml += "[valueMember]=\"'" + this.ToCammelCase(formControl.Field.ValueMember) + "'\" ";
                ControlHtml += "[displayMember]=\"'" + this.ToCammelCase(formControl.Field.DisplayMember) + "'\"> ";
                ControlHtml += "</az-combobox>";

                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el combobox para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control AUTOCOMPLETE.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateAutocompleteField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);

                //Crea el autocomplete
                string ControlHtml = "<bpm-dataset-search formControlName=\"" + controlName + "\" ";
                ControlHtml += "[enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\" ";
                ControlHtml += "[idDataset] =\"" + formControl.Field.IdDataset.ToString() + "\" ";
                ControlHtml += this.GetNgModelBinding(formControl.Field) + " ";
                ControlHtml += "[parameters]=\"parameters.dataset_params_" + formControl.Field.IdDataset.ToString() + "\" ";
                ControlHtml += "[valueMember]=\"'" + this.ToCammelCase(formControl.Field.ValueMember) + "'\" ";
                ControlHtml += "[displayMember]=\"'" + this.ToCammelCase(formControl.Field.DisplayMember) + "'\"> ";
                ControlHtml += "</bpm-dataset-search>";

                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el combobox para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de fecha.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateDateField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);
                //Crea el calendario
                string ControlHtml = "<az-input-date formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + " [enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\"></az-input-date>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el control de fecha para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de fecha y hora.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateDateTimeField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);
                //Crea el calendario
                string ControlHtml = "<az-input-date-time formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + " [enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\"></az-input-date-time>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el control de fecha y hora para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de tiempo.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateTimeField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);
                //Crea el control de tiempo
                string ControlHtml = "<az-input-time formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + " [enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\"></az-input-time>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el control de tiempo para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control numérico.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateNumericField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);
                
                string ControlHtml = "<az-input-number formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field);
                ControlHtml += " [min]=\"" + formControl.Field.LimiteInferior.ToString() + "\"";
                ControlHtml += " [max]=\"" + formControl.Field.LimiteSuperior.ToString() + "\"";
                if (formControl.Formato != null && formControl.Formato != string.Empty)
                {
                    ControlHtml += " format=\"" + formControl.Formato + "\"";
                }

                ControlHtml += "></az-input-number>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el control numérico para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }

       
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control CHECKBOX.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateCheckBoxField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);
                //Crea el checkbox
                string ControlHtml = "<az-checkbox [label]=\"'" + this.ToTemplateLiteral(formControl.Field.Etiqueta) + "'\" formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + " [enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\"></az-checkbox>";
                ControlHtml =  this.WrapWithColumn(contenedor, formControl, ControlHtml);
                this.AgregarHtmlTag(ControlHtml, contenedor, html);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear el checkbox para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control TEXTBOX.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateTextBoxField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);
                //Crea el textbox
                string ControlHtml = "<az-textbox formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + " [enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\"></az-textbox>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear el textbox para el campo: " + formControl.Field.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control MEMO.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateMemoField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);

                //Crea el textarea
                string ControlHtml = "<az-textarea formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + " [enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\"></az-textarea>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear el area de texto para el campo: " + formControl.Field.Identity.ToString(), ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de imagenes.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateImageBoxField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);

                //Crea la caja de imagenes
                string ControlHtml = "<br/><miratix-image-box formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + " [enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\"></miratix-image-box>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear control de imágen para el campo: " + formControl.Field.Identity.ToString(), ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de archivos.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateFileBoxField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);

                //Crea la caja de archivos
                string ControlHtml = "<miratix-file-box formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + " [enabled]=\"" + (!formControl.ReadOnly).ToString().ToLower() + "\"></miratix-file-box>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);

            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear control de archivos para el campo: " + formControl.Field.Identity.ToString(), ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis del control de mapas.
        /// </summary>
        /// <param name="contenedor">Contenedor alq ue pertenece el control.</param>
        /// <param name="formControl">Control del formulario.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateMapBoxField(ContenedorInfo contenedor, FormControl formControl, StringBuilder html)
        {
            try
            {
                //Determina el id del control
                string controlName = GetFormControlName(formControl);

                //Crea la caja de mapas
                string ControlHtml = "<miratix-position formControlName=\"" + controlName + "\" " + this.GetNgModelBinding(formControl.Field) + "></miratix-position>";
                this.CreateFormField(contenedor, formControl, html, ControlHtml);
            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear control de mapa para el campo: " + formControl.Field.Identity.ToString() + "-" + formControl.Field.NamedPath, ex);
            }
        }
        //=====================================================================
        /// <summary>
        /// Crear la sintaxis de los controles de los campos del contenedor.
        /// </summary>
        /// <param name="contenedor">Contenedor al que pertenecen los controles.</param>
        /// <param name="html">Sintaxis html existente.</param>
        private void CreateFields(ContenedorInfo contenedor, StringBuilder html)
        {
            try
            {
                //Crea el resto de controles
                foreach (FormControl control in contenedor.Controles)
                {
                    //Si el campo se obtuvo de un dataset, utilizará controles para mostrar listas
                    if (control.Field.IdDataset > 0)
                    {
                        if (control.Control.Tag == "COMBOBOX")
                            this.CreateComboBoxField(contenedor, control, html);
                        else if (control.Control.Tag == "AUTOCOMPLETE")
                            this.CreateAutocompleteField(contenedor, control, html);
                    }
                    else //Campo normal
                    {
                        if (control.Control.Tag == "LABEL")
                            this.CreateLabelField(contenedor, control, html); //Crea la etiqueta.
                        else if (control.Control.Tag == "TEXTBOX")
                            this.CreateTextBoxField(contenedor, control, html);
                        else if (control.Control.Tag == "MEMO")
                            this.CreateMemoField(contenedor, control, html);
                        else if (control.Control.Tag == "IMAGEBOX")
                            this.CreateImageBoxField(contenedor, control, html);
                        else if (control.Control.Tag == "FILEBOX")
                            this.CreateFileBoxField(contenedor, control, html);
                        else if (control.Control.Tag == "CHECKBOX")
                            this.CreateCheckBoxField(contenedor, control, html);
                        else if (control.Control.Tag == "NUMERICINPUT")
                            this.CreateNumericField(contenedor, control, html);
                        else if (control.Control.Tag == "DATEPICKER")
                            this.CreateDateField(contenedor, control, html);
                        else if (control.Control.Tag == "TIMEPICKER")
                            this.CreateTimeField(contenedor, control, html);
                        else if (control.Control.Tag == "DATETIMEPICKER")
                            this.CreateDateTimeField(contenedor, control, html);
                       
                        else if (control.Control.Tag == "MAP")
                            this.CreateMapBoxField(contenedor, control, html);
                        else if (control.Control.Tag == "GRID")
                            this.CreateGridField(contenedor, (GridControl)control, html);
                        else if (control.Control.Tag == "CAROUSEL")
                            this.CreateCarouselField(contenedor, (CarouselControl)control, html);
                        else if (control.Control.Tag == "MULTIPOINTMAP")
                            this.CreateLocationsField(contenedor, (MultiPointMap)control, html);


                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Error al crear los campos del contenedor: " + contenedor.Identity.ToString(), ex);
            }

        }
        //=====================================================================
        /// <summary>
        /// Genera el formulario en html.
        /// </summary>
        /// <param name="idFormulario">Identificador del formulario.</param>
        /// <returns></returns>
        public string LoadHtmlUI(int idFormulario)
        {
            try
            {
                StringBuilder html = new StringBuilder();
                // Controls are loaded as part of the tree, because the markup is built from each
                // section's Controles.
                List<ContainerNode> contenedores = LoadContainers(idFormulario, true);
                this.CreateContainers(contenedores, html);

                return html.ToString();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la UI del formulario.", ex);
            }
        }

        //=====================================================================
        /// <summary>
        /// Genera el formulario en formato Json
        /// </summary>
        /// <param name="idFormulario">Identificador del formulario</param>
        /// <returns></returns>
        public string LoadJsonUI(int idFormulario)
        {
            try
            {
                List<ContainerNode> contenedores = LoadContainers(idFormulario, true);
                // The same tree is serialized, with controls included, instead of being rendered
                // to markup.
                return JsonConvert.SerializeObject(contenedores);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar la UI del formulario.", ex);
            }
        }
        #endregion
        //---------------------------------------------------------------------
        #region Métodos específicos de la entidad.
        //=====================================================================
        /// <summary>
        /// Constructor de la clase.
        /// </summary>
        /// <param name="connection">Conexión.</param>
        public FormularioService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base("BPM", "Formularios", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
           
        }
        //=====================================================================
        /// <summary>
        /// Constructor de la clase.
        /// </summary>
        /// <param name="connection">Conexión.</param>
        public FormularioService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null)
        {
        }
        //=====================================================================
        /// <summary>
        /// Constructor de la clase.
        /// </summary>
        public FormularioService(Guid sessionID) : this(sessionID, null)
        {
        }
        

        //=====================================================================
        /// <summary>
        /// Constructor de la clase.
        /// </summary>
        internal FormularioService()
            : this(Guid.Empty)
        {
        }
		#endregion

        #region Metodos de acceso a datos.
        //=====================================================================
        /// <summary>
        /// Entrega la información de detalle de una entidad.
		/// </summary>
		/// <param name="idFormulario">Identificador único de la entidad.</param>
        /// <param name="formulario">Información de la entidad solicitada.</param>
        /// <param name="checkStatus">Indica si se debe verificar el estatus de la entidad.</param>

        public override void GetDetail(int idFormulario, FormularioInfo formulario, bool checkStatus)
		{
            // The base call fills ItemInfo, which the lines below read. Direct casts throw on
            // DBNull.
            base.GetDetail(idFormulario, formulario, checkStatus);
            formulario.Nombre = ItemInfo["Nombre"].ToString();
            formulario.IdDocumento = (int)ItemInfo["IdDocumento"];
            formulario.Version = (int)ItemInfo["Version"];
            formulario.Titulo = ItemInfo["Titulo"].ToString();
            formulario.IdCampoDominio = (int)ItemInfo["IdCampoDominio"];
            formulario.Ancho = (int)ItemInfo["Ancho"];
            formulario.Alto = (int)ItemInfo["Alto"];
        }
        //=====================================================================
        /// <summary>
        /// Actualiza la información de la entidad.
        /// </summary>
        /// <param name="formulario">Información de la entidad a actualizar.</param>
        /// <returns> Información actualizada de la entidad.</returns>
        public override FormularioInfo Update(FormularioInfo formulario)
        {
            // Parameters are added before base.Update, which runs SPUpdate with them.
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = formulario.Nombre;
            SPUpdate.Parameters.Add("@IdDocumento", DbType.Int32).Value = formulario.IdDocumento;
            SPUpdate.Parameters.Add("@Version", DbType.Int32).Value = formulario.Version;
            SPUpdate.Parameters.Add("@Titulo", DbType.String).Value = formulario.Titulo;
            SPUpdate.Parameters.Add("@IdCampoDominio", DbType.Int32).Value = formulario.IdCampoDominio;
            SPUpdate.Parameters.Add("@Ancho", DbType.Int32).Value = formulario.Ancho;
            SPUpdate.Parameters.Add("@Alto", DbType.Int32).Value = formulario.Alto;
            return base.Update(formulario);
        }
        //=====================================================================
        /// <summary>
        /// Valida la información del objeto.        
        /// </summary>
        /// <param name="formulario">Formulario a validar.</param>
        /// <returns>
        /// Verdadero si el formulario es válido (si puede ser salvado)
        /// Falso si el formulario no es válido.
        /// </returns>
        protected override bool ValidateInfo(FormularioInfo formulario)
        {
            // A name made only of blanks counts as empty.
            if (formulario.Nombre.Trim() == string.Empty) throw new BusinessException("El nombre del formulario no puede estar vacío.");
            return base.ValidateInfo(formulario);
        }
        //=====================================================================
        /// <summary>
        /// Crea una nueva información de entidad.
        /// </summary>
        /// <returns> Nueva información de la entidad.</returns>
        public override FormularioInfo Create()
        {
            return new FormularioInfo();
        }
        #endregion

    }
}

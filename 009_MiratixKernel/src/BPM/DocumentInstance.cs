using Miratix.Kernel.BPM;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Dynamic;

namespace Miratix.Kernel.BPM
{
    /// <summary>
    /// Represents a document instance.
    /// </summary>
    public class DocumentInstance
    {
        /// <summary>
        /// Initialize a new instance of 'DocumentInstance.
        /// </summary>
        public DocumentInstance()
        {
            // Each new instance gets a fresh Guid, and the creation date is today with no time
            // part.
            this.ID = Guid.NewGuid();
            this.Folio = string.Empty;
            this.Fecha = DateTime.Today;
            this.Contenido = new XmlDocument();
            this.Referencia = string.Empty;
            this.Posicion = string.Empty;
            this.PCUpdate = string.Empty;
            this.Nodes = new List<DocumentNode>();
        }

        /// <summary>
        /// Gets the document instance universal identifier.
        /// </summary>
        [JsonProperty()]
        public Guid ID { get; internal set; }
        /// <summary>
        /// Gets the type of document id.
        /// </summary>
        [JsonProperty()]
        public int IdDocumento { get; internal set; }
        /// <summary>
        /// Gets the type of document name.
        /// </summary>
        [JsonProperty()]
        public string TipoDocumento { get; internal set; }
        /// <summary>
        /// Gets the version number.
        /// </summary>
        [JsonProperty()]
        public int Version { get; internal set; }
        /// <summary>
        /// Gets the creation date.
        /// </summary>
        [JsonProperty()]
        public DateTime Fecha { get; internal set; }
        /// <summary>
        /// Gets the creation date in string.
        /// </summary>
        public string FechaStr { get { return this.Fecha.ToString("dd/MM/yyyy"); } }
        /// <summary>
        /// Gets the folio.
        /// </summary>
        [JsonProperty()]
        public string Folio { get; internal set; }
        /// <summary>
        /// Gets the XML content.
        /// </summary>
        [JsonIgnore()]
        public XmlDocument Contenido { get; internal set; }
        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        public string Referencia { get; set; }
        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        public double Latitud { get; set; }
        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        public double Longitud { get; set; }
        /// <summary>
        /// Gets or sets the altitude.
        /// </summary>
        public double Altitud { get; set; }
        /// <summary>
        /// Gets the position;
        /// </summary>
        public string Posicion { get; internal set; }
        /// <summary>
        /// Gets the assigned user.
        /// </summary>
        [JsonProperty()]
        public int IdUsuarioAsignado { get; internal set; }
        /// <summary>
        /// Gets the current step id.
        /// </summary>
        [JsonProperty()]
        public int IdWorkflowStep { get; internal set; }
        /// <summary>
        /// Gets the current step information.
        /// </summary>
        [JsonProperty()]
        public WorkflowStep CurrentStep { get; internal set; }
        /// <summary>
        /// Gets the status id.
        /// </summary>
        [JsonProperty()]
        public int IdStatus { get; internal set; }
        /// <summary>
        /// Gets the status.
        /// </summary>
        [JsonProperty()]
        public string Status { get; internal set; }
        /// <summary>
        /// Gets the date at which the step starts.
        /// </summary>
        [JsonProperty()]
        public DateTime StartStep { get; internal set; }
        /// <summary>
        /// Gets the date at which the step ends.
        /// </summary>
        [JsonProperty()]
        public DateTime EndStep { get; internal set; }
        /// <summary>
        /// Gets if the current step has start step date.
        /// </summary>
        [JsonProperty()]
        public bool HasStartStep { get; internal set; }
        /// <summary>
        /// Gets if the current step has end step date.
        /// </summary>
        [JsonProperty()]
        public bool HasEndStep { get; internal set; }
        /// <summary>
        /// Gets or sets the branch id.
        /// </summary>
        public int IdSucursal { get; set; }
        /// <summary>
        /// Gets or sets the company id.
        /// </summary>
        public int IdEmpresa { get; set; }

        /// <summary>
        /// Gets the date of the last update.
        /// </summary>
        [JsonProperty()]
        public DateTime LastUpdate { get; internal set; }
        /// <summary>
        /// Gets the user that updates the document instance.
        /// </summary>
        [JsonProperty()]
        public int UserUpdate { get; internal set; }
        /// <summary>
        /// Gets the pc name.
        /// </summary>
        [JsonProperty()]
        public string PCUpdate { get; internal set; }

        /// <summary>
        /// Gets the document nodes. Ussar la propiedad ContenidoJson
        /// </summary>
        [Obsolete("Utiliar propiedad 'ContenidoJson'")]
        public List<DocumentNode> Nodes { get; internal set; }
        /// <summary>
        /// Obtiene almacena el contenido del documento en formato JSON.
        /// </summary>
        public JObject ContenidoJson { get; set; }

        /// <summary>
        /// Converts the content of the XML document to a string.
        /// </summary>
        /// <returns></returns>
        public string GetContentXml()
        {
            StringBuilder sb = new StringBuilder();
            // A UTF-8 writer makes Save emit encoding="utf-8", which is the exact declaration text
            // stripped below.
            StringWriterWithEncoding sw = new StringWriterWithEncoding(sb, new UTF8Encoding());
            this.Contenido.Save(sw);

            string result = sb.ToString();

            //Erase the XML declaration header
            return result.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
        }

        /// <summary>
        /// Converts one JSON value into the attribute text for the given data-type tag; unknown
        /// tags fall back to the raw JSON text.
        /// </summary>
        private string GetXmlValue(TipoDatoInfo tipoDato, JToken jsonValue)
        {
            if (tipoDato.Tag == "STRING")
            {
                return jsonValue.ToString();
            }
            else if (tipoDato.Tag == "INT" || tipoDato.Tag == "BIGINT" || tipoDato.Tag == "DECIMAL")
            {
                return jsonValue.ToString();
            }
            else if (tipoDato.Tag == "DATE" || tipoDato.Tag == "TIME" || tipoDato.Tag == "DATETIME")
            {
                // Date, time and datetime all become yyyy-MM-ddTHH:mm:ss; for example, 5 Mar 2020
                // 14:07:09 gives "2020-03-05T14:07:09", with no fraction or offset. The token must
                // convert to DateTime.
                return ((DateTime)jsonValue).ToString("yyyy-MM-dd") + "T" + ((DateTime)jsonValue).ToString("HH:mm:ss");
            }
            else if (tipoDato.Tag == "BOOLEAN")
            {
                return jsonValue.ToString();
            }
            else if (tipoDato.Tag == "LOCATION")
            {
                return jsonValue.ToString();
            }
            else if (tipoDato.Tag == "FILE" || tipoDato.Tag == "IMAGE")
            {
                // File and image fields store only the file ID in XML, not the file content or
                // metadata.
                Kernel.Business.FileInfo file = jsonValue.ToObject<Kernel.Business.FileInfo>();
                return file.ID.ToString();
            }
            else if (tipoDato.Tag == "ENTITY")
            {
                return jsonValue.ToString();
            }
            else
            {
                return jsonValue.ToString();
            }
        }

        /// <summary>
        /// Walks the field definitions against the JSON content: complex non-collection fields
        /// become nested elements, collections become a wrapper element holding one child per array
        /// item, and simple fields become attributes on parent.
        /// </summary>
        private void CreateElements(XmlDocument xmlDoc, XmlElement parent, List<CampoInfo> fields, JObject jsonContent)
        {
            fields.ForEach(delegate (CampoInfo field)
            {
                try
                {
                    if (field.ComplexType && !field.Coleccion)
                    {
                        //create element
                        XmlElement xmlField = xmlDoc.CreateElement(field.XmlTag);

                        //asmble children
                        CreateElements(xmlDoc, xmlField, field.Children, jsonContent);

                        //append child to parent
                        parent.AppendChild(xmlField);
                    }
                    else //not complex
                    {
                        if (field.Coleccion)
                        {
                            // A collection field is expected to have exactly one child definition
                            // that describes each item; any extra children are ignored.
                            CampoInfo detailField = field.Children[0];

                            XmlElement xmlField = xmlDoc.CreateElement(field.XmlTag);

                            //recorrer la coleccion 
                            JArray coleccion = (JArray)jsonContent.SelectToken(field.MemberPath);

                            foreach (JObject subDoc in coleccion)
                            {
                                //create element
                                XmlElement xmlDetailField = xmlDoc.CreateElement(detailField.XmlTag);

                                //asmble children
                                CreateElements(xmlDoc, xmlDetailField, detailField.Children, subDoc);

                                //append child to parent
                                xmlField.AppendChild(xmlDetailField);
                            }

                            parent.AppendChild(xmlField);
                        }
                        else
                        {
                            // A simple field uses GetMemberPath() while a collection uses
                            // MemberPath; inside collection items, the path is resolved relative
                            // to subDoc.
                            JToken jsonValue = jsonContent.SelectToken(field.GetMemberPath());

                            XmlAttribute attr = xmlDoc.CreateAttribute(field.XmlTag);
                            attr.Value = GetXmlValue(field.TipoDato, jsonValue);
                            parent.Attributes.Append(attr);

                        }
                    }
                }
                catch (Exception ex)
                {

                    // Failures are wrapped per field with its identity and path, and the wrapping
                    // repeats at each nesting level.
                    throw new BusinessException("Error al crear el elmento xml para el nodo: " + field.Identity.ToString()
                        + " - " + field.NamedPath, ex);
                }


            });
        }


        /// <summary>
        /// Builds the XML from the obsolete DocumentNode tree; each value's type formats its own
        /// attribute text.
        /// </summary>
        private void CreateElements(XmlDocument content, XmlElement parent, List<DocumentNode> nodes)
        {
            foreach (DocumentNode node in nodes)
            {
                try
                {
                    //Es un nodo complejo
                    if (node.FieldInfo.ComplexType)
                    {
                        //Crea el elemento
                        XmlElement element = content.CreateElement(node.FieldInfo.XmlTag);

                        //Crea los hijos del elemento
                        CreateElements(content, element, node.Children);

                        //Agrega el elemento
                        parent.AppendChild(element);
                    }
                    //No es un nodo complejo
                    else
                    {
                        //CREA EL ATRIBUTO
                        XmlAttribute attr = content.CreateAttribute(node.FieldInfo.XmlTag);
                        attr.Value = node.FieldValue.GetXmlValue(node.FieldInfo.TipoDato);
                        parent.Attributes.Append(attr);
                    }
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al crear el elmento xml para el nodo: " + node.FieldInfo.Identity.ToString()
                        + " - " + node.FieldInfo.NamedPath, ex);
                }
            }
        }

        /// <summary>
        /// Creates the XML tree from the field values.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Utilizr CreateXMLDocument()")]
        public XmlDocument CreateContent()
        {
            XmlDocument document = new XmlDocument();

            try
            {
                // Both builders use "Root" as the document element, matching the /Root paths that
                // document actions select.
                XmlElement root = document.CreateElement("Root");

                this.CreateElements(document, root, this.Nodes);

                //append the root node to the document
                document.AppendChild(root);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el contenido XML del documento.", ex);
            }

            return document;
        }

        public XmlDocument CreateXMLDocument(List<CampoInfo> fields)
        {
            XmlDocument document = new XmlDocument();

            try
            {
                XmlElement root = document.CreateElement("Root");

                // ContenidoJson must be set beforehand; it is not initialized by the constructor.
                CreateElements(document, root, fields, this.ContenidoJson);

                //append the root node to the document
                document.AppendChild(root);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al crear el contenido XML del documento.", ex);
            }

            return document;
        }

        public string GetJSON()
        {
            // Serializes Nodes, not ContenidoJson.
            return JsonConvert.SerializeObject(this.Nodes);
        }
    }
}

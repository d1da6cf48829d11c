using System;
using System.Xml;

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Informe para impresoras matriciales
    /// </summary>
    public class Report
    {
        
        /// <summary>
        /// Altura en líneas del papel
        /// </summary>
        public int PaperHeight
        {
            get;
            set;
        }

        /// <summary>
        /// Tamaño de fuente
        /// </summary>
        public int FontSize
        {
            get;
            set;
        }

        /// <summary>
        /// Espaciado de línea a utilizar
        /// </summary>
        public string LineSpacing
        {
            get;
            set;
        }

        /// <summary>
        /// Sección de encabezado
        /// </summary>
        private ReportSection _Header;
        /// <summary>
        /// Sección de encabezado
        /// </summary>
        public ReportSection Header
        {
            get
            {
                return _Header;
            }
        }

        /// <summary>
        /// Sección de grupo
        /// </summary>
        private GroupSection _GroupHeader;
        /// <summary>
        /// Sección de grupo
        /// </summary>
        public GroupSection GroupHeader
        {
            get
            {
                return _GroupHeader;
            }
        }
        
        /// <summary>
        /// Sección de detalle
        /// </summary>
        private ReportSection _Detail;
        /// <summary>
        /// Sección de detalle
        /// </summary>
        public ReportSection Detail
        {
            get
            {
                return _Detail;
            }
        }

        /// <summary>
        /// Pie de grupo
        /// </summary>
        private ReportSection _GroupFooter;
        /// <summary>
        /// Pie de grupo
        /// </summary>
        public ReportSection GroupFooter
        {
            get
            {
                return _GroupFooter;
            }
        }
        
        /// <summary>
        /// Sección de pie
        /// </summary>
        private ReportSection _Footer;
        /// <summary>
        /// Sección de pie
        /// </summary>
        public ReportSection Footer
        {
            get
            {
                return _Footer;
            }
        }

        /// <summary>
        /// Constructos
        /// </summary>
        public Report()
        {
            _Header = new ReportSection("Header");
            _GroupHeader = new GroupSection("GroupHeader");
            _Detail = new ReportSection("Detail");
            _GroupFooter = new GroupSection("GroupFooter");
            _Footer = new ReportSection("Footer");
            // Default of 44 lines per page, used when the template gives no paper height.
            PaperHeight = 44;
            FontSize = 12;
            LineSpacing = "";
        }
        
        #region Métodos privados

        /// <summary>
        /// Obtiene la alineación de un texto a partir de su valor de cadena
        /// </summary>
        /// <param name="alignment"></param>
        /// <returns></returns>
        private Alignment GetAlignment(string alignment)
        {
            Alignment alig = Alignment.Left;
            switch (alignment)
            {
                case "left":
                    alig = Alignment.Left;
                    break;
                case "right":
                    alig = Alignment.Right;
                    break;
                case "center":
                    alig = Alignment.Center;
                    break;
            }
            return alig;
        }

        ///<summary>
        ///Carga los atributos de una seccion de reporte
        ///</summary>
        private void LoadSectionObjects(ReportSection section)
        {

            // Sections are found by element name under Report, so each section's Name must match
            // the XML tag.
            XmlNode secNodo = xmlDoc.SelectSingleNode("/Report/" + section.Name);

            if (secNodo != null)
            {
                foreach (XmlNode nodo in secNodo.ChildNodes)
                {
                    if (nodo.Name == "Field")
                    {
                        ReportField objField = new ReportField();
                        // Column, line, length and textAlign are required on fields; a missing
                        // attribute throws and Load wraps it.
                        objField.Column = int.Parse(nodo.Attributes["column"].Value);
                        objField.Line = int.Parse(nodo.Attributes["line"].Value);
                        objField.Lenght = int.Parse(nodo.Attributes["length"].Value);
                        objField.TextAlign = GetAlignment(nodo.Attributes["textAlign"].Value);
                        objField.FieldName = nodo.Attributes["name"].Value;
                        if (nodo.Attributes["format"] == null)
                            objField.Format = string.Empty;
                        else
                            objField.Format = nodo.Attributes["format"].Value;
                        // The object is both key and value; two objects at the same line and
                        // column make Add throw because the keys compare equal.
                        section.Objects.Add(objField, objField);
                    }
                    else if (nodo.Name == "Label")
                    {
                        ReportLabel objLabel = new ReportLabel();
                        objLabel.Column = int.Parse(nodo.Attributes["column"].Value);
                        objLabel.Line = int.Parse(nodo.Attributes["line"].Value);
                        objLabel.Lenght = int.Parse(nodo.Attributes["length"].Value);
                        objLabel.TextAlign = GetAlignment(nodo.Attributes["textAlign"].Value);
                        objLabel.Text = nodo.Attributes["text"].Value;
                        section.Objects.Add(objLabel, objLabel);
                    }
                    else if (nodo.Name == "Aggregate")
                    {
                        ReportAggregate objAggregate = new ReportAggregate();
                        objAggregate.Column = int.Parse(nodo.Attributes["column"].Value);
                        objAggregate.Line = int.Parse(nodo.Attributes["line"].Value);
                        objAggregate.Lenght = int.Parse(nodo.Attributes["length"].Value);
                        // For aggregates only, textAlign is optional and defaults to left.
                        if (nodo.Attributes["textAlign"] == null)
                            objAggregate.TextAlign = Alignment.Left;
                        else
                            objAggregate.TextAlign = GetAlignment(nodo.Attributes["textAlign"].Value);
                        // Expression and filter use DataTable.Compute syntax, for example
                        // Sum(Importe).
                        objAggregate.Expression = nodo.Attributes["expression"].Value;
                        if (nodo.Attributes["filter"] == null)
                            objAggregate.Filter = string.Empty;
                        else
                            objAggregate.Filter = nodo.Attributes["filter"].Value;
                        if (nodo.Attributes["format"] == null)
                            objAggregate.Format = string.Empty;
                        else
                            objAggregate.Format = nodo.Attributes["format"].Value;
                        section.Objects.Add(objAggregate, objAggregate);
                    }
                    else if (nodo.Name == "EscapeCode")
                    {
                        ReportEscapeCode rec = new ReportEscapeCode();
                        rec.Column = int.Parse(nodo.Attributes["column"].Value);
                        rec.Line = int.Parse(nodo.Attributes["line"].Value);
                        rec.Lenght = int.Parse(nodo.Attributes["length"].Value);
                        rec.TextAlign = GetAlignment(nodo.Attributes["textAlign"].Value);
                        rec.Code = nodo.Attributes["code"].Value;
                        section.Objects.Add(rec, rec);
                    }

                }
            }
        }

        /// <summary>
        /// Carga las propiedades generales del informe
        /// </summary>
        private void LoadReportProperties()
        {
            // encontrar los atributos del nodo root
            XmlNode secNodo = xmlDoc.SelectSingleNode("/Report");

            // obtener el tamaño de la letra
            if (secNodo.Attributes["fontSize"] != null)
                FontSize = int.Parse(secNodo.Attributes["fontSize"].Value);

            // obtener el espaciado de línea
            if (secNodo.Attributes["lineSpacing"] != null)
                LineSpacing = secNodo.Attributes["lineSpacing"].Value;

            // obtener el alto de la página
            PaperHeight = int.Parse(secNodo.Attributes["paperHeight"].Value);

            // precargar secciones
            LoadSectionProperties(Header);
            // paperHeight is required here, unlike fontSize and lineSpacing.
            LoadSectionProperties(Detail);
            LoadSectionProperties(Footer);
            LoadSectionProperties(GroupFooter);
            // The group header also needs a field attribute; the group footer is loaded as a plain
            // section.
            LoadGroupSectionProperties(GroupHeader);

        }

        /// <summary>
        /// Carga las propiedades de una sección
        /// </summary>
        /// <param name="section"></param>
        private void LoadSectionProperties(ReportSection section)
        {
            // encontrar el nodo
            XmlNode secNodo = xmlDoc.SelectSingleNode("/Report/" + section.Name);
            if (secNodo != null)
            {
                // A section without a node keeps height 1 from its constructor.
                section.Height = int.Parse(secNodo.Attributes["height"].Value);
            }
        }

        /// <summary>
        /// Precarga las propiedades de una sección de grupo
        /// </summary>
        /// <param name="section"></param>
        private void LoadGroupSectionProperties(GroupSection section)
        {
            // encontrar el nodo
            XmlNode secNodo = xmlDoc.SelectSingleNode("/Report/" + section.Name);
            if (secNodo != null)
            {
                section.Height = int.Parse(secNodo.Attributes["height"].Value);
                section.Field = secNodo.Attributes["field"].Value;
            }
        }

        ///<summary>
        ///Carga el reporte deacuerdo a la estructura del documento
        ///</summary>
        private void LoadReport()
        {

            if (xmlDoc != null)
            {

                LoadReportProperties();

                LoadSectionObjects(Header);

                XmlNode grNodo = xmlDoc.SelectSingleNode("/Report/GroupHeader");
                // Group footer objects load only when a group header node exists, so a footer on
                // its own is ignored.
                if (grNodo != null)
                {
                    LoadSectionObjects(GroupHeader);
                    LoadSectionObjects(GroupFooter);
                }

                LoadSectionObjects(Detail);
                LoadSectionObjects(Footer);

            }
            else
                throw new PrintingException("No se ha cargado ningún documento o archivo de reporte");

        }

        #endregion

        #region Métodos públicos

        ///<summary>
        /// Carga un documento xml
        ///</summary>
        public void Load(XmlDocument report)
        {
            try
            {
                xmlDoc = report;

                LoadReport();
            }
            catch (Exception ex)
            {
                throw new PrintingException("Error al cargar informe", ex);
            }
        }


        ///<summary>
        /// Carga el reporte pasándole la ruta del archivo xml
        ///</summary>

        public void Load(string fileName)
        {
            try
            {
                //Inicializar el objeto XmlDocument
                xmlDoc = new XmlDocument();
                // External entities and DTDs are not resolved when loading from a file.
                xmlDoc.XmlResolver = null;
                //Cargar el archivo xml a travéz del objeto
                xmlDoc.Load(fileName);
                //Cargar las propiedades y objetos del informe
                LoadReport();
            }
            catch (Exception ex)
            {
                throw new PrintingException("Error al cargar el informe del archivo " + fileName, ex);
            }
        }

        #endregion

        /// <summary>
        /// Documento XML del informe
        /// </summary>
        private XmlDocument xmlDoc;

   }
}

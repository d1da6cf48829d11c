/*
 * Service for the Celulas catalog in the Distribution area. It loads and saves records through
 * CatalogService and converts Area to and from a polygon string. It also lists cells for an
 * idSucursal, queues a transpiler job that carries an uploaded file, and renders a stored Area as
 * a KML temporary file. Every database and file call reuses the Connection and Transaction given
 * to the constructor, so the work joins the caller's transaction when one is supplied.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using System.Collections.Generic;
using Miratix.Data;
using Newtonsoft.Json;
using System.Xml;
using System.IO;
using System.Text;
using Miratix.Kernel.Common;
using Miratix.Kernel.Geolocation;

namespace Miratix.Business.Distribucion
{
    public class CelulaService : CatalogService<CelulaInfo>
    {
        /// <summary>
        /// Runs fxCelulasCBO with idSucursal and returns its rows. Any failure comes back as a
        /// BusinessException with the original as the inner exception.
        /// </summary>
        public DataTable LoadList(int idSucursal)
        {
            DataTable dt = new DataTable();

            try
            {
                FunctionSQL lsql = new FunctionSQL("Distribution", "fxCelulasCBO", this.Connection, this.Transaction);
                lsql.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                dt = lsql.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista Celulas de distribución.", ex);
            }

            return dt;
        }

        /// <summary>
        /// Does not change the cell itself. It packs the uploaded file into the transpiler
        /// settings, enqueues a TRANSLATOR_TRANSPILER job and returns the queued job's ID. A
        /// BusinessException passes through as is; any other error is wrapped.
        /// </summary>
        public int AreaFromFile(CelulaArea info)
        {
            try
            {
                // The file bytes travel only in the parameter whose Field is FileContent. Without
                // that parameter the job is still queued, but with no file content.
                var ParamFileContent = info.Transpiler.DatasetInput.Parameters.Find(r => r.Field == "FileContent");
                
                if (ParamFileContent != null)
                {
                    // This has to happen before the Transpiler is serialized below, because the
                    // job keeps a JSON string and later changes to info would not reach it.
                    ParamFileContent.Value = Convert.ToBase64String(info.File.Content);
                }

                var JobService = new Kernel.Queue.JobService(this.SessionID, this.Connection, this.Transaction);
                
                var Parameters = JsonConvert.SerializeObject(info.Transpiler);

                var JobRequest = new Kernel.Queue.Job();
                JobRequest.ReferenceDate = DateTime.Now;
                JobRequest.Parameters = Parameters;
                // Reference is the current time in yy-MM-dd HHmmss form, followed directly by the
                // original file name with no separator.
                JobRequest.Reference = DateTime.Now.ToString("yy-MM-dd HHmmss") + info.File.OriginalFileName;
                JobRequest.ScheduleDate = DateTimeOffset.Now;

                var Queued = JobService.EnqueueJob("TRANSLATOR_TRANSPILER", JobRequest);

                return Queued.ID;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar la tarea del archivo", ex);
            } 
        }

        /// <summary>
        /// An empty Area raises a BusinessException inside the try. The catch below wraps it, so
        /// the caller gets it as the inner exception of the outer error, like any other failure.
        /// </summary>
        public FileLink GetAreaKml(int IdCelula)
        {
            try
            {
                Miratix.Kernel.Business.FileLink Kml=null;
                
                var Celula=GetDetailFromCache(IdCelula);

                if(Celula.Area.Count > 0)
                {
                    Kml = CreateKml(Celula);
                }
                else
                {
                    throw new BusinessException("El elemento no tiene asignada un area geografica");
                }
                
                return Kml;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el kml de la celula", ex);
            }
        }

        /// <summary>
        /// Builds a KML document that holds Area as one LineString, saves it through FileService as
        /// a new TemporaryFileInfo, and returns a FileLink that carries that file's FileUri. The
        /// cell record is not modified.
        /// </summary>
        public FileLink CreateKml(CelulaInfo Celula)
        {
            try
            {
                FileLink Kml = new FileLink();
                // For example, Identity 12 and Code C01 give 12_C01.kml.
                Kml.FileName = Celula.Identity + "_" + Celula.Code + ".kml";

                XmlDocument Document = new XmlDocument();

                try
                {
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(Document.NameTable);
                    string cfdiNS = @"http://www.sat.gob.mx/cfd/3";
                    string kmlNS = @"http://www.opengis.net/kml/2.2";

                    // The root element uses the KML namespace by default, so child elements
                    // are created in that namespace too and are serialized without xmlns="".
                    Document.LoadXml("<?xml version='1.0' encoding='utf-8'?>\n<kml xmlns='" + kmlNS + "'></kml>");

                    XmlElement kml = (XmlElement)Document.SelectSingleNode("/kml");

                    // The tree built below is kml, then Document (id root_doc), which holds a
                    // Schema with one SimpleField and a Folder. The Folder holds a Name and a
                    // Placemark, and the Placemark holds Style, ExtendedData and
                    // MultiGeometry/LineString/coordinates. The schemaUrl #kml_poligono refers to
                    // the Schema id set here, so these strings must change together.
                    XmlElement document = Document.CreateElement(string.Empty, "Document", kmlNS);
                    document.SetAttribute("id", "root_doc");

                    XmlElement schema = Document.CreateElement(string.Empty, "Schema", kmlNS);
                    schema.SetAttribute("name", "kml_poligono");
                    schema.SetAttribute("id", "kml_poligono");

                    XmlElement simpleField = Document.CreateElement(string.Empty, "SimpleField", kmlNS);
                    simpleField.SetAttribute("name", "id");
                    simpleField.SetAttribute("type", "float");

                    XmlElement folder = Document.CreateElement(string.Empty, "Folder", kmlNS);

                    XmlElement name = Document.CreateElement(string.Empty, "Name", kmlNS);
                    name.InnerText = "kml_poligono";

                    folder.AppendChild(name);

                    XmlElement placemark = Document.CreateElement(string.Empty, "Placemark", kmlNS);

                    XmlElement style = Document.CreateElement(String.Empty,"Style",kmlNS);
                    
                    XmlElement lineStyle = Document.CreateElement(String.Empty, "LineStyle", kmlNS);

                    XmlElement color = Document.CreateElement(String.Empty, "color", kmlNS);
                    color.InnerText = @"ff0000ff";

                    XmlElement polyStyle = Document.CreateElement(String.Empty, "PolyStyle", kmlNS);
                    XmlElement fill = Document.CreateElement(String.Empty, "fill", kmlNS);
                    fill.InnerText = "0";

                    XmlElement extendedData = Document.CreateElement(String.Empty, "ExtendedData", kmlNS);

                    XmlElement schemaData = Document.CreateElement(String.Empty, "SchemaData", kmlNS);
                    schemaData.SetAttribute("schemaUrl", "#kml_poligono");

                    XmlElement simpleData = Document.CreateElement(String.Empty, "SimpleData", kmlNS);
                    simpleData.SetAttribute("name", "id");
                    simpleData.InnerText = "2";

                    XmlElement multiGeometry = Document.CreateElement(String.Empty, "MultiGeometry", kmlNS);
                    XmlElement lineString = Document.CreateElement(String.Empty, "LineString", kmlNS);
                    XmlElement Area = Document.CreateElement(String.Empty, "coordinates", kmlNS);

                    // Worked example: vertices (lat 19.5, lng -99.1) and (lat 19.6, lng -99.2)
                    // give "-99.1,19.5 -99.2,19.6 ", with a trailing space. Points keep list order
                    // and none is added.
                    var Coordinates = string.Empty;
                    
                    Celula.Area.ForEach(punto => {
                        // KML wants longitude before latitude, separated by commas, with spaces
                        // between points. No altitude is written. Numbers are written with the
                        // invariant culture, so the decimal separator is always a point.
                        Coordinates += punto.lng.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + punto.lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ";
                    });
                    
                    Area.InnerText = Coordinates;

                    // The AppendChild order sets element order in the output, for example Style
                    // before ExtendedData before MultiGeometry inside the Placemark.
                    lineString.AppendChild(Area);
                    multiGeometry.AppendChild(lineString);

                    schemaData.AppendChild(simpleData);
                    extendedData.AppendChild(schemaData);

                    lineStyle.AppendChild(color);
                    polyStyle.AppendChild(fill);

                    style.AppendChild(lineStyle);
                    style.AppendChild(polyStyle);

                    placemark.AppendChild(style);
                    placemark.AppendChild(extendedData);
                    placemark.AppendChild(multiGeometry);

                    folder.AppendChild(placemark);

                    schema.AppendChild(simpleField);

                    document.AppendChild(schema);

                    document.AppendChild(folder);

                    Document.DocumentElement.AppendChild(document);

                    StringBuilder result = new StringBuilder();
                    // The XML is written to a string through a writer given UTF-8, then encoded as
                    // UTF-8 bytes. Encoding.UTF8.GetBytes adds no byte-order mark.
                    StringWriterWithEncoding stringWriter = new StringWriterWithEncoding(result, new System.Text.UTF8Encoding());

                    Document.Save(stringWriter);

                    FileService fileService = new FileService(this.SessionID, this.Connection, this.Transaction);

                    TemporaryFileInfo tempFile = new TemporaryFileInfo();
                    tempFile.Content = System.Text.Encoding.UTF8.GetBytes(result.ToString());
                    tempFile.ContentType = "kml";
                    tempFile.Extension = "kml";

                    var newTempFile = fileService.Save(tempFile);

                    Kml.Uri = newTempFile.FileUri;
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al obtener la representación del Area en KML.", ex);
                }

                return Kml;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el Uri del archivo kml asociado ala celula: ", ex);
            }
        }

        /// <summary>
        /// Every constructor ends up here. The shorter overloads pass null for the connection and
        /// transaction, and the parameterless one passes Guid.Empty. Connection and Transaction are
        /// set only after the base constructor has run.
        /// </summary>
        public CelulaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) 
            : 
            base("Distribution","Celulas", sessionID) 
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public CelulaService(Guid sessionID, IDbConnection connection)
            : 
            this(sessionID, connection, null) 
        {
        }

        public CelulaService(Guid sessionID)
            : this(sessionID, null)
        {
        }

        internal CelulaService() : this(Guid.Empty) { }

        /// <summary>
        /// The base call comes first, and only then are the cell columns read from this.ItemInfo.
        /// The (int) casts unbox, so DBNull or a non-Int32 value throws InvalidCastException.
        /// </summary>
        public override void GetDetail(int idCelula, CelulaInfo celula, bool checkStatus)
        {
            base.GetDetail(idCelula, celula, checkStatus);
            celula.Nombre = this.ItemInfo["Nombre"].ToString();
            celula.IdCuenta = (int)this.ItemInfo["IdCuenta"];
            celula.IdEstVen = (int)this.ItemInfo["IdEstVen"];

            // Area is left as it was when the column is DBNull or the text Null. Otherwise Polygon
            // parses the string and its Vertices become Area.
            if (ItemInfo["Area"] != DBNull.Value && ItemInfo["Area"].ToString() != "Null") celula.Area = new Polygon(ItemInfo["Area"].ToString()).Vertices;

        }

        /// <summary>
        /// Adds the cell fields to SPUpdate before handing over to base.Update. Area is sent as the
        /// string from Polygon.GetGeographyString, and GetDetail reads it back through the Polygon
        /// constructor.
        /// </summary>
        public override CelulaInfo Update(CelulaInfo celula)
        {
            this.SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = celula.Nombre;
            this.SPUpdate.Parameters.Add("@IdCuenta", DbType.Int32).Value = celula.IdCuenta;
            this.SPUpdate.Parameters.Add("@IdEstVen", DbType.Int32).Value = celula.IdEstVen;
            this.SPUpdate.Parameters.Add("@Area", DbType.String).Value = Polygon.GetGeographyString(celula.Area);
            return base.Update(celula);
        }

        /// <summary>
        /// Adds no checks beyond the base class.
        /// </summary>
        protected override Boolean ValidateInfo(CelulaInfo celula)
        {
            return base.ValidateInfo(celula);
        }

        /// <summary>
        /// Returns a blank CelulaInfo whose Area stays unset until something assigns it.
        /// </summary>
        public override CelulaInfo Create()
        {
            return new CelulaInfo();
        }
    }
}

/*
 * Manages Frecuencias records in the Distribution schema together with their per-day rows and an
 * optional geographic area. A detail read loads the base record, Nombre and Tipo, the day list
 * from fxFrecuenciaDiaSEL, and the area polygon when one is stored. Saving writes the master row,
 * then the days under the identity that save returned, then reloads the record into the result.
 * The area can be exported as a KML file stored through FileService. AreaFromFile hands an
 * uploaded file, Base64-encoded, to a transpiler run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Miratix.Kernel.Business;
using System.Data;
using Miratix.Kernel.Security;
using Miratix.Data;
using Miratix.Kernel.Geolocation;
using Miratix.Kernel.Common;
using Miratix.Business.Translator;
using System.Xml;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Servicio para la gestión de Frecuencia.
    /// </summary>
    public class FrecuenciaService : CatalogService<FrecuenciaInfo>
    {
        /// <summary>
        /// Fills a fresh DataTable from fxFrecuenciaDiaSEL for one frequency and maps each row to a
        /// FrecuenciaDia through DataTableUtils.
        /// </summary>
        public List<FrecuenciaDia> FrecuenciaDiaSEL(int IdFrecuencia)
        {
            DataTable Result = new DataTable();
            FunctionSQL fxFrecuencia = new FunctionSQL(SchemaName.Distribution, "fxFrecuenciaDiaSEL", Connection, Transaction);
            fxFrecuencia.Parameters.Add("@IdFrecuencia", DbType.Int32).Value = IdFrecuencia;
            fxFrecuencia.Fill(Result);
            return DataTableUtils.ToList<FrecuenciaDia>(Result);
            
        }

        /// <summary>
        /// Only the first item decides whether stored rows are cleared. When Dias[0] has identity 0
        /// and the frequency already has day rows, all of them are deleted before saving. For
        /// example, seven new days with identity 0 over a frequency with stored days delete those
        /// days first, then run FrecuenciaDiaUPD seven times. An empty list does nothing. A list
        /// whose first item has a nonzero identity keeps the stored rows.
        /// </summary>
        public void FrecuenciaDiaUPD(List<FrecuenciaDia> Dias,int IdFrecuencia)
        {
            //Verificar si es un nuevo registro, comprobar que no existan otro con el mismo id
            
            if (Dias.Count > 0 && Dias[0].identity == 0 && FrecuenciaDiaExists(IdFrecuencia))
                FrecuenciaDiaDEL(IdFrecuencia);

            
            foreach (FrecuenciaDia item in Dias)
            {
                //Ejecutar procedimiento de actualizacion
                StoredProcedure spFrecuenciaDiaUPD = new StoredProcedure(SchemaName.Distribution, "FrecuenciaDiaUPD", Connection, this.Transaction);
                // Each day is sent with its own identity, so new items with identity 0 and
                // existing ones go through the same procedure call.
                spFrecuenciaDiaUPD.Parameters.Add("@IdFrecuenciaDia", DbType.Int32).Value = item.identity;
                spFrecuenciaDiaUPD.Parameters.Add("@IdFrecuencia", DbType.Int32).Value = IdFrecuencia;
                spFrecuenciaDiaUPD.Parameters.Add("@Dia", DbType.Int32).Value = item.Dia;
                spFrecuenciaDiaUPD.Parameters.Add("@Visita", DbType.Boolean).Value = item.Visita;
                spFrecuenciaDiaUPD.Execute();
 
            }
            
        }

        public bool FrecuenciaDiaExists(int IdFrecuencia)
        {
            FunctionSQL fxFrecuenciaDiaExist = new FunctionSQL(SchemaName.Distribution, "fxFrecuenciaDiaExist", Connection, this.Transaction);
            fxFrecuenciaDiaExist.Parameters.Add("@IdFrecuencia", DbType.Int32).Value = IdFrecuencia;
            // The scalar is cast straight to int, so fxFrecuenciaDiaExist must return an integer;
            // any value above zero counts as existing.
            return (int)fxFrecuenciaDiaExist.GetScalar() > 0;
        }

        /// <summary>
        /// Removes every day row of the frequency in a single procedure call.
        /// </summary>
        public void FrecuenciaDiaDEL(int IdFrecuencia)
        {
            //Ejecutar procedimiento de eliminación
            StoredProcedure spFrecuenciaDiaUPD = new StoredProcedure(SchemaName.Distribution, "FrecuenciaDiaDEL", Connection, Transaction);
            spFrecuenciaDiaUPD.Parameters.Add("@IdFrecuencia", DbType.Int32).Value = IdFrecuencia;
            spFrecuenciaDiaUPD.Execute();
        }

        public void AreaFromFile(FrecuenciaArea info)
        {
            try
            {
                // Looks for the transpiler input parameter whose Field is FileContent and, if
                // found, stores the uploaded bytes there as Base64. For example, bytes 1, 2, 3
                // become AQID. Without such a parameter the transpiler still runs, only without
                // the file content.
                ParameterInfo parameter = info.Transpiler.DatasetInput.Parameters.Find(r => r.Field == "FileContent");
                if (parameter != null)
                {
                    parameter.Value = Convert.ToBase64String(info.File.Content); ;
                }
                TranspilerService TranspilerSrv = new TranspilerService(SessionID,Connection,Transaction); 
                TranspilerSrv.Transpiler(info.Transpiler);
            }
            catch (BusinessException e)
            {
                // BusinessExceptions from the transpiler pass through; other failures are wrapped
                // with a message about registering the file's task.
                throw e;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al registrar la tarea del archivo", e);
            }
        }

        public FileLink GetAreaKml(int IdFrecuencia)
        {
            try
            {
                FileLink Result = null;
                // The record comes from the cache, so the KML reflects the cached area.
                FrecuenciaInfo Frecuencia = GetDetailFromCache(IdFrecuencia);
                if (Frecuencia.Area.Count > 0)
                {
                    Result = CreateKml(Frecuencia);
                }
                else
                {
                    // This exception is caught by the catch below and wrapped again, so the caller
                    // sees the outer message with this one as the inner exception.
                    throw new BusinessException("El elemento no tiene asignada un area geografica");
                }

                return Result;
            }
            catch (Exception e)
            {
                throw new BusinessException("Error al obtener el kml de la celula", e);
            }
        }

        public FileLink CreateKml(FrecuenciaInfo Frecuencia)
        {
            try
            {
                FileLink Result = new FileLink();
                // The file name joins identity and code; for example, identity 12 and code A1 give
                // 12_A1.kml.
                Result.FileName = Frecuencia.Identity + "_" + Frecuencia.Code + ".kml";
                XmlDocument xmlDocument = new XmlDocument();
                 
                   

                // Errors in the build are wrapped once by this inner catch and again by the outer
                // one, so they reach the caller as a BusinessException two levels deep.
                try
                {
                    //namespace
                    var manager = new XmlNamespaceManager(xmlDocument.NameTable);
                    // Every element below is created in this namespace, the same as the default
                    // namespace on the kml root, so the serializer writes them without an empty
                    // xmlns declaration.
                    string ns = @"http://www.opengis.net/kml/2.2";

                    //Estructura base del archivo kml.
                    xmlDocument.LoadXml("<?xml version='1.0' encoding='utf-8'?>\n" +
                                        "<kml xmlns='" + ns + "'></kml>");

                    //Kml
                    XmlElement KmlRoot = (XmlElement)xmlDocument.SelectSingleNode("/kml");

                    //Document
                    XmlElement Document = xmlDocument.CreateElement(string.Empty, "Document", ns);
                    Document.SetAttribute("id", "root_doc");

                    //Schema
                    XmlElement Schema = xmlDocument.CreateElement(string.Empty, "Schema", ns);
                    // This id must match the schemaUrl #kml_poligono set on SchemaData below;
                    // renaming one requires renaming the other.
                    Schema.SetAttribute("name", "kml_poligono");
                    Schema.SetAttribute("id", "kml_poligono");
                    XmlElement SimpleField = xmlDocument.CreateElement(string.Empty, "SimpleField", ns);
                    SimpleField.SetAttribute("name", "id");
                    SimpleField.SetAttribute("type", "float");

                    //Folder 
                    XmlElement Folder = xmlDocument.CreateElement(string.Empty, "Folder", ns);
                    XmlElement Name = xmlDocument.CreateElement(string.Empty, "Name", ns);
                    Name.InnerText = "kml_poligono";
                    Folder.AppendChild(Name);

                    //Placemark 
                    XmlElement Placemark = xmlDocument.CreateElement(string.Empty, "Placemark", ns);
                    XmlElement Style = xmlDocument.CreateElement(string.Empty, "Style", ns);
                    XmlElement LineStyle = xmlDocument.CreateElement(string.Empty, "LineStyle", ns);
                    XmlElement LcColor = xmlDocument.CreateElement(string.Empty, "color", ns);
                    LcColor.InnerText = "ff0000ff";
                    XmlElement PolyStyle = xmlDocument.CreateElement(string.Empty, "PolyStyle", ns);
                    XmlElement PsColor = xmlDocument.CreateElement(string.Empty, "fill", ns);
                    PsColor.InnerText = "0";
                    XmlElement ExtendedData = xmlDocument.CreateElement(string.Empty, "ExtendedData", ns);
                    XmlElement SchemaData = xmlDocument.CreateElement(string.Empty, "SchemaData", ns);
                    SchemaData.SetAttribute("schemaUrl", "#kml_poligono");
                    XmlElement SdData = xmlDocument.CreateElement(string.Empty, "SimpleData", ns);
                    SdData.SetAttribute("name", "id");
                    SdData.InnerText = "2";

                    //Multigeometry-Documento 
                    XmlElement MultiGeometry = xmlDocument.CreateElement(string.Empty, "MultiGeometry", ns);
                    // The vertices become a single LineString inside a MultiGeometry, drawn in
                    // list order, so the outline closes only if the last vertex repeats the first.
                    XmlElement LineString = xmlDocument.CreateElement(string.Empty, "LineString", ns);
                    XmlElement Coordinates1 = xmlDocument.CreateElement(string.Empty, "coordinates", ns);
                    string Coordinates = string.Empty;
                    // Coordinates go in KML order, longitude first and then latitude, separated by
                    // spaces. Numbers are written with the invariant culture, so the decimal
                    // separator is always a point.
                    Frecuencia.Area.ForEach(punto =>
                    {
                        // For vertices at lng -99.1, lat 19.4 and lng -99.2, lat 19.5, the text
                        // becomes -99.1,19.4 -99.2,19.5 with a trailing space.
                        Coordinates = Coordinates + punto.lng.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + punto.lat.ToString(System.Globalization.CultureInfo.InvariantCulture) + " ";
                    });
                    Coordinates1.InnerText = Coordinates;
                    LineString.AppendChild(Coordinates1);
                    MultiGeometry.AppendChild(LineString);


                    //Unir estructura
                    SchemaData.AppendChild(SdData);
                    // Children are attached bottom-up. The Placemark receives Style, ExtendedData
                    // and MultiGeometry in that order, and Document receives Schema before Folder.
                    ExtendedData.AppendChild(SchemaData);
                    LineStyle.AppendChild(LcColor);
                    PolyStyle.AppendChild(PsColor);
                    Style.AppendChild(LineStyle);
                    Style.AppendChild(PolyStyle);
                    Placemark.AppendChild(Style);
                    Placemark.AppendChild(ExtendedData);

                    Placemark.AppendChild(MultiGeometry);
                    Folder.AppendChild(Placemark);

                    Schema.AppendChild(SimpleField);
                    Document.AppendChild(Schema);
                    Document.AppendChild(Folder);

                    // DocumentElement is the kml root parsed by LoadXml, so Document becomes its
                    // only child.
                    xmlDocument.DocumentElement.AppendChild(Document);

                    StringBuilder sb = new StringBuilder();
                    // The writer is given a UTF8Encoding so the saved text matches the utf-8
                    // declaration; that text is then encoded to UTF-8 bytes for the file.
                    StringWriterWithEncoding sw = new StringWriterWithEncoding(sb, new System.Text.UTF8Encoding());
                    xmlDocument.Save(sw);

                    FileService FileSvc = new FileService(SessionID, Connection, Transaction);

                    TemporaryFileInfo t = new TemporaryFileInfo();
                    t.Content = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                    t.ContentType = "kml";
                    t.Extension = "kml";

                    // FileService.Save returns the stored temporary file, whose FileUri becomes
                    // the result's Uri alongside the name built above.
                    TemporaryFileInfo temp = FileSvc.Save(t);
                    Result.Uri = temp.FileUri;

                }
                catch (Exception err)
                {
                    throw new BusinessException("Error al obtener la representación del Area en KML.", err);
                }
                return Result;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener el Uri del archivo kml asociado a la frecuencia: ", ex);
            }
        }


        #region Constructores

        /// <summary>
        /// The shorter constructors chain here with null for any missing connection or transaction;
        /// the internal one also uses Guid.Empty.
        /// </summary>
        public FrecuenciaService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base(SchemaName.Distribution, "Frecuencias", sessionID)
        {
            Connection = connection;
            Transaction = transaction;
        }

        public FrecuenciaService(Guid sessionID, IDbConnection connection) : this(sessionID, connection, null) { }

        public FrecuenciaService(Guid sessionID) : this(sessionID, null) { }

        internal FrecuenciaService() : this(Guid.Empty) { }



        #endregion
 

        #region Metodos Privados
        #endregion
        #region Metodos Publicos

        public override void GetDetail(int idFrecuencia, FrecuenciaInfo frecuencia, Boolean checkStatus)
        {
            base.GetDetail(idFrecuencia, frecuencia, checkStatus);
            frecuencia.Nombre = ItemInfo["Nombre"].ToString();
            frecuencia.Tipo = ItemInfo["Tipo"].ToString();
            frecuencia.Dias = FrecuenciaDiaSEL(frecuencia.Identity);
            // Area is set only when the column is neither DBNull nor the literal text Null. The
            // text is then parsed by Polygon and its Vertices become the area. Otherwise
            // frecuencia.Area keeps whatever value it had.
            if (ItemInfo["Area"] != DBNull.Value && ItemInfo["Area"].ToString() != "Null")
                frecuencia.Area = new Polygon(ItemInfo["Area"].ToString()).Vertices;
        }

        public override FrecuenciaInfo Update(FrecuenciaInfo frecuencia)
        {
            //BusinessRules
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = frecuencia.Nombre;
            // Nombre and Tipo are added to SPUpdate before base.Update, the same order the other
            // services here follow for their own columns.
            SPUpdate.Parameters.Add("@Tipo", DbType.String).Value = frecuencia.Tipo;

            //Actualizar maestro
            FrecuenciaInfo result = base.Update(frecuencia);
            // The days use result.Identity rather than frecuencia.Identity, so a new frequency's
            // days get the id assigned by the master save.
            FrecuenciaDiaUPD(frecuencia.Dias, result.Identity);
            //La información puede venir de excel
            GetDetail(result.Identity, result, false);
            // The returned object has been reloaded by GetDetail with checkStatus false, so
            // Nombre, Tipo, Dias and any stored Area hold database values.
            return result;
        }

        /// <summary>
        /// Accepts every FrecuenciaInfo without calling the base validation.
        /// </summary>
        protected override bool ValidateInfo(FrecuenciaInfo frecuencia)
        {
            return true;
        }

        public override FrecuenciaInfo Create()
        {
            return new FrecuenciaInfo();
        }
        #endregion
        #region Métodos Privados
        #endregion
    }
}

/*
 * Stores fiscal invoice XML documents and queries a comparison of stored invoices against screen
 * filters. An upload, either one XML or a zip of them, is written to a temporary folder on the
 * file server, read back as text and parsed into a ComprobanteInfo, which Update sends to
 * ComprobantesFiscalesUPD. Every comparison query goes through the ComprobantesSATComparativo
 * procedure. GetParameters supplies the shared filter parameters, @Operacion picks rows (0) or a
 * count (1), and GetSearchFilter and GetSortOrder turn condition and sort collections into WHERE
 * and ORDER BY text. A separate pair of methods saves and reads a comparison's scheduling record.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Business.Utils.Barcode;
using Miratix.Kernel;
using System.Xml;
using System.Text;
using Miratix.Kernel.Common;
using Miratix.Kernel.Search;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public partial class ComprobanteService : Service
    {
        /// <summary>
        /// Passes session, connection and transaction to the base Service and also sets Connection
        /// and Transaction here; every procedure call in this class runs on them.
        /// </summary>
        public ComprobanteService(Guid sessionID, IDbConnection connection, IDbTransaction transaction) : base(sessionID, connection, transaction)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        #region "Metodos"

        /// <summary>
        /// Copies each ComprobanteInfo field into the matching ComprobantesFiscalesUPD parameter,
        /// with UUID sent as its string form and Comprobante as XML text. UpdateComprobante(bool,
        /// string) calls it once a document has been parsed and checked.
        /// </summary>
        public void Update(ComprobanteInfo comprobanteFiscal)
        {
            StoredProcedure command = new StoredProcedure("Accounting", "ComprobantesFiscalesUPD", this.Connection, this.Transaction);
            command.Parameters.Add("@FechaFactura", DbType.DateTime).Value = comprobanteFiscal.FechaFactura;
            command.Parameters.Add("@Serie", DbType.String).Value = comprobanteFiscal.Serie;
            command.Parameters.Add("@Folio", DbType.Int32).Value = comprobanteFiscal.Folio;
            command.Parameters.Add("@HoraFactura", DbType.DateTime).Value = comprobanteFiscal.HoraFactura;
            command.Parameters.Add("@UUID", DbType.String).Value = comprobanteFiscal.UUID.ToString();
            command.Parameters.Add("@RFCEmisor", DbType.String).Value = comprobanteFiscal.RFCEmisor;
            command.Parameters.Add("@RFCReceptor", DbType.String).Value = comprobanteFiscal.RFCReceptor;
            command.Parameters.Add("@SubTotal", DbType.Decimal).Value = comprobanteFiscal.SubTotal;
            command.Parameters.Add("@Descuento", DbType.Decimal).Value = comprobanteFiscal.Descuento;
            command.Parameters.Add("@Total", DbType.Decimal).Value = comprobanteFiscal.Total;
            command.Parameters.Add("@Version", DbType.Decimal).Value = comprobanteFiscal.Version;
            command.Parameters.Add("@Comprobante", DbType.Xml).Value = comprobanteFiscal.Comprobante;
            command.Parameters.Add("@Cancelado", DbType.Boolean).Value = comprobanteFiscal.Cancelado;

             command.Execute();
        }


        public DataTable LoadComprobanteComparativo(string compania, DateTime fechaIni, DateTime fechaFin, bool tienPoliza, bool noTienePoliza, bool existSiSatNoDorrivan, bool existNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool CancNoSatSiDorrivan, int idBranch,SearchConditionCollection conditions)
        {
            StoredProcedure command = new StoredProcedure("Accounting", "ComprobantesSATComparativo", this.Connection, this.Transaction);
            
            command.Parameters.Add("@Compania", DbType.String).Value = compania;
            command.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni;
            command.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin;
            command.Parameters.Add("@TienePoliza", DbType.Boolean).Value = tienPoliza;
            command.Parameters.Add("@NoTienePoliza", DbType.Boolean).Value = noTienePoliza;
            command.Parameters.Add("@ExistSiSatNoDorrivan", DbType.Boolean).Value = existSiSatNoDorrivan;
            command.Parameters.Add("@ExistNoSatSiDorrivan", DbType.Boolean).Value = existNoSatSiDorrivan;
            command.Parameters.Add("@CancSiSatNoDorrivan", DbType.Boolean).Value = cancSiSatNoDorrivan;
            command.Parameters.Add("@CancNoSatSiDorrivan", DbType.Boolean).Value = CancNoSatSiDorrivan;
            command.Parameters.Add("@IdSucursal", DbType.Int32).Value = idBranch;
            command.Parameters.Add("@Operacion", DbType.Int32).Value = 0;
            command.Parameters.Add("@Pagina", DbType.Int32).Value = DBNull.Value;
            command.Parameters.Add("@NumRows", DbType.Int32).Value = DBNull.Value;

            return command.GetTable();

        }

        /// <summary>
        /// Stages the uploaded bytes in a folder named by a fresh GUID under accounting\comprobante
        /// on the file server and passes each XML text found to UpdateComprobante(bool, string).
        /// Any error, the unsupported-extension one included, is rethrown as a BusinessException
        /// with the original as inner exception.
        /// </summary>
        public void UpdateComprobante(bool cancelado, Kernel.Business.FileInfo fileInfo)
        {
            try
            {
                String nomImagenRepo = Guid.NewGuid().ToString();

                string filePath = Server.FileServerPath + "\\accounting\\comprobante\\" + nomImagenRepo;

                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                    // Both "xml" and ".xml" are accepted because the caller's extension may or may
                    // not carry the dot; the same applies to zip.
                    if (fileInfo.Extension.ToLower() == "xml" || fileInfo.Extension.ToLower() == ".xml")
                    {
                        // The upload is written to disk and read straight back with
                        // File.ReadAllText, which decodes by byte order mark or else as UTF-8. The
                        // staging folder is deleted before parsing starts.
                        string nombreAdjunto = Guid.NewGuid().ToString();
                        string sFile;
                              using (FileStream fs = new FileStream(filePath + "\\" + nombreAdjunto + ".xml", FileMode.Create, FileAccess.Write))
                                {
                                    fs.Write(fileInfo.Content, 0, fileInfo.Content.Length);
                                }
                            sFile = File.ReadAllText(filePath + "\\" + nombreAdjunto + ".xml");
                            Directory.Delete(filePath, true);
                            UpdateComprobante(cancelado, sFile);
                    }
                    else if (fileInfo.Extension.ToLower() == "zip" || fileInfo.Extension.ToLower() == ".zip")
                    {

                        String nomArchivo = Guid.NewGuid().ToString();

                                using (FileStream fs = new FileStream(filePath + "\\" + nomArchivo + ".zip", FileMode.Create, FileAccess.Write))
                                {
                                    fs.Write(fileInfo.Content, 0, fileInfo.Content.Length);
                                }

                                // The archive is unpacked beside itself in the same folder, so the
                                // loop below also meets the .zip file, whose extension does not
                                // match and is skipped.
                                ExtraerZip(filePath + "\\" + nomArchivo + ".zip", filePath);

                                // Directory.GetFiles lists only the top level, so XML files inside
                                // subfolders of the archive are not read. Each XML is saved as a
                                // separate invoice in turn; an exception from one ends the loop
                                // and later files are not saved.
                                foreach (string file in Directory.GetFiles(filePath))
                                {
                                    System.IO.FileInfo archivo = new System.IO.FileInfo(file);

                                    if (archivo.Extension.ToLower() == "xml" || archivo.Extension.ToLower() == ".xml")
                                    {

                                        string sFile = File.ReadAllText(file);
                                        UpdateComprobante(cancelado, sFile);

                                    }
                                               
                                }

                                // A recursive delete removes the archive, the extracted files and
                                // any subfolders at once.
                                Directory.Delete(filePath, true);

                    }
                    else
                        throw new BusinessException("Formato de archivo no soportado");
            }
            catch(Exception ex)
            {
                throw new BusinessException("Ocurrió un problema al guardar el comprobante fiscal",ex);
            }
        }

        /// <summary>
        /// Reads the attribute by the name given and, when that is absent or empty, retries with
        /// the first letter upper-cased, so "fecha" also finds "Fecha" and "rfc" finds "Rfc".
        /// GetAttribute yields an empty string, not null, for a missing attribute, so an empty
        /// result means neither spelling holds a value.
        /// </summary>
        private static string GetAtributo(XmlElement elemento, string nombre)
        {
            string valor = elemento.GetAttribute(nombre);
            if (valor.Length == 0)
                valor = elemento.GetAttribute(char.ToUpper(nombre[0]) + nombre.Substring(1));
            return valor;
        }

        /// <summary>
        /// Extracts every archive entry under the target directory. Each entry's full destination
        /// is resolved first; one landing outside the directory, such as an entry named "..\a.xml",
        /// aborts with a BusinessException, possibly after earlier entries were written. Entries
        /// with an empty Name are folder entries and only create the folder.
        /// </summary>
        private static void ExtraerZip(string archivoZip, string directorio)
        {
            // The trailing separator matters to the prefix test below: without it a sibling folder
            // whose name starts with the same text, like "abc2" beside "abc", would pass.
            string destino = Path.GetFullPath(directorio + "\\");

            using (ZipArchive archive = ZipFile.OpenRead(archivoZip))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destinoEntrada = Path.GetFullPath(Path.Combine(destino, entry.FullName));

                    if (!destinoEntrada.StartsWith(destino, StringComparison.OrdinalIgnoreCase))
                        throw new BusinessException("El archivo zip contiene rutas no válidas");

                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(destinoEntrada);
                        continue;
                    }

                    Directory.CreateDirectory(Path.GetDirectoryName(destinoEntrada));
                    // With overwrite false, two entries resolving to the same file make
                    // ExtractToFile throw an IOException.
                    entry.ExtractToFile(destinoEntrada, false);
                }
            }
        }

        /// <summary>
        /// Parses one invoice document, fills a ComprobanteInfo and saves it through Update. Nodes
        /// are located with absolute XPath in the cfd version 3 and TimbreFiscalDigital namespaces,
        /// so a root in any other namespace is not found as Comprobante.
        /// </summary>
        public void UpdateComprobante(bool cancelado,String xml)
        {
                // Loading xml
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);

                // Setup namespaces
                XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
                manager.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");
                manager.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");

                // Get the node comprobante
                XmlElement comprobante = (XmlElement)doc.SelectSingleNode("/cfd:Comprobante", manager);

                // Get the node emisor
                XmlElement emisor = (XmlElement)comprobante.SelectSingleNode("/cfd:Comprobante/cfd:Emisor", manager);

                //Get the node receptor
                XmlElement receptor = (XmlElement)comprobante.SelectSingleNode("/cfd:Comprobante/cfd:Receptor", manager);

                //Get the node timbre
                XmlElement timbre = (XmlElement)comprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/tfd:TimbreFiscalDigital", manager);

                ComprobanteInfo info = new ComprobanteInfo();

                // The one fecha attribute feeds two fields: FechaFactura keeps only the date at
                // midnight, HoraFactura the full date and time. An empty fecha makes
                // DateTime.Parse throw a FormatException.
                info.FechaFactura = DateTime.Parse( GetAtributo(comprobante, "fecha")).Date;
                info.Serie = GetAtributo(comprobante, "serie");
                // GetAttribute returns an empty string for a missing attribute, so an invoice
                // without folio or descuento gets 0 for that value.
                string folio = GetAtributo(comprobante, "folio");
                info.Folio = folio.Length > 0 ? int.Parse(folio) : 0;
                info.HoraFactura = DateTime.Parse(GetAtributo(comprobante, "fecha"));
                
                // subTotal, total and version are required here: an empty value makes
                // decimal.Parse throw a FormatException.
                info.SubTotal = decimal.Parse(GetAtributo(comprobante, "subTotal"));
                string descuento = GetAtributo(comprobante, "descuento");
                info.Descuento = descuento.Length > 0 ? decimal.Parse(descuento) : 0;
                info.Total = decimal.Parse(GetAtributo(comprobante, "total"));
                info.Version = decimal.Parse(GetAtributo(comprobante, "version"));


                // Re-serialises the loaded document into a string. The writer declares UTF-8, so
                // that exact declaration text is swapped for one naming utf-16, the encoding of
                // the .NET string sent to Update as the XML parameter.
                StringBuilder sb = new StringBuilder();
                StringWriterWithEncoding sw = new StringWriterWithEncoding(sb, new System.Text.UTF8Encoding());
                doc.Save(sw);
                sb.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<?xml version=\"1.0\" encoding=\"utf-16\"?>");

                info.Comprobante = sb.ToString();

                info.Cancelado = cancelado;

                // These three checks run after the fields above are filled but before Update, so a
                // document lacking the stamp, issuer or receiver node is never saved. The UUID
                // attribute must be valid GUID text or Guid.Parse throws a FormatException.
                if (timbre != null)
                    info.UUID = Guid.Parse(timbre.GetAttribute("UUID"));
                else
                    throw new BusinessException("El comprobante cargado no se encuentra timbrado");

                if (emisor != null)
                    info.RFCEmisor = GetAtributo(emisor, "rfc");
                else
                    throw new BusinessException("El comprobante no contiene los datos del emisor");

                if (receptor != null)
                    info.RFCReceptor = GetAtributo(receptor, "rfc");
                else
                    throw new BusinessException("El comprobante no contiene los datos del receptor");

                Update(info);
        }

        public void UpdateProgramacionComparativo(ComparativoComprobantesSAT comparativo)
        {
            StoredProcedure command = new StoredProcedure("Accounting", "ComparativoComprobantesSATINS", this.Connection, this.Transaction);
            command.Parameters.Add("@IdProgramacion", DbType.Int32, ParameterDirection.InputOutput).Value = comparativo.IdProgramacion;
            command.Parameters.Add("@Fecha", DbType.DateTime).Value = comparativo.Fecha.Date;
            command.Parameters.Add("@IdStatus", DbType.Int32).Value = comparativo.IdStatus;
            command.Parameters.Add("@FileServer", DbType.String).Value = comparativo.FileServer;

            command.Execute();

            comparativo.IdProgramacion = (int)command.Parameters["@IdProgramacion"].Value;
        }

        /// <summary>
        /// Reads a schedule record by id from the fxComparativoComprobantesSATSel function. Only
        /// the first row is used; with no row the result is a new, unfilled
        /// ComparativoComprobantesSAT rather than null.
        /// </summary>
        public ComparativoComprobantesSAT GetProgramacionComparativo(int idProgramacion)
        {
            FunctionSQL function = new FunctionSQL("Accounting", "fxComparativoComprobantesSATSel", this.Connection, this.Transaction);
            function.Parameters.Add("@IdProgramacion", DbType.Int32).Value = idProgramacion;

            using (IDataReader reader = function.GetReader())
            {

            ComparativoComprobantesSAT comparativo = new ComparativoComprobantesSAT();

            if (reader.Read())
            {

                comparativo.IdProgramacion = (int)reader["IdProgramacion"];
                comparativo.Fecha = (DateTime)reader["Fecha"];
                comparativo.IdStatus = (int)reader["IdStatus"];
                comparativo.FileServer = reader["FileServer"].ToString();
                
            }

            return comparativo;
            }
        }

        protected byte [] GetQrCode(string qrString)
        {
            if (qrString != string.Empty)
            {
                CodeGenerator gen = new CodeGenerator();

                CodeGenerator.GenerateQrCode(qrString);

                return null;
            }
            else
                return null;
        }

        public DataTable Search(string compania, DateTime fechaIni, DateTime fechaFin, bool tienePoliza, bool noTienePoliza, bool existeSiSatNoDorrivan, bool existeNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan, bool docEmitido, bool docRecibido, int idBranch , SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            
            StoredProcedure command = new StoredProcedure("Accounting", "ComprobantesSATComparativo", this.Connection, this.Transaction);
            command.CommandTimeOut = 0;
            SearchManager.SearchParameterCollection collection = GetParameters(compania, fechaIni, fechaFin,tienePoliza, noTienePoliza, existeSiSatNoDorrivan, existeNoSatSiDorrivan, cancSiSatNoDorrivan, cancNoSatSiDorrivan, docEmitido, docRecibido, idBranch);

            foreach (SearchManager.SearchParameter parameter in collection)
            {
                command.Parameters.Add(parameter.Name, parameter.Type).Value = parameter.Value;
            }

            command.Parameters.Add("@Operacion", DbType.Int32).Value = 0;
            command.Parameters.Add("@Pagina", DbType.Int32).Value = page;
            command.Parameters.Add("@NumRows", DbType.Int32).Value = pageSize;

            if (conditions.Count > 0)
            {
                command.Parameters.Add("@Conditions", DbType.String).Value = GetSearchFilter(conditions, true);
            }

            // The requested order goes as its ORDER BY text; without one the procedure keeps its own.
            if (sortOrder != null && sortOrder.Count > 0)
                command.Parameters.Add("@SortOrder", DbType.String).Value = GetSortOrder(sortOrder, true);

            return command.GetTable();
        }


        public DataTable Search(string compania, DateTime fechaIni, DateTime fechaFin, bool tienePoliza, bool noTienePoliza, bool existeSiSatNoDorrivan, bool existeNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan, bool docEmitido, bool docRecibido, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder)
        {

            StoredProcedure command = new StoredProcedure("Accounting", "ComprobantesSATComparativo", this.Connection, this.Transaction);
            command.CommandTimeOut = 0;
            SearchManager.SearchParameterCollection collection = GetParameters(compania, fechaIni, fechaFin, tienePoliza, noTienePoliza, existeSiSatNoDorrivan, existeNoSatSiDorrivan, cancSiSatNoDorrivan, cancNoSatSiDorrivan, docEmitido, docRecibido, idBranch);

            foreach (SearchManager.SearchParameter parameter in collection)
            {
                command.Parameters.Add(parameter.Name, parameter.Type).Value = parameter.Value;
            }

            command.Parameters.Add("@Operacion", DbType.Int32).Value = 0;
            command.Parameters.Add("@Pagina", DbType.Int32).Value = 0;
            command.Parameters.Add("@NumRows", DbType.Int32).Value = 0;

            if (conditions.Count > 0)
            {
                command.Parameters.Add("@Conditions", DbType.String).Value = GetSearchFilter(conditions, true);
            }

            return command.GetTable();
        }


        public int GetTotalRecords(string compania, DateTime fechaIni, DateTime fechaFin, bool tienePoliza, bool noTienePoliza, bool existeSiSatNoDorrivan, bool existeNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan, bool docEmitido, bool docRecibido, int idBranch, SearchConditionCollection conditions)
        {
            StoredProcedure command = new StoredProcedure("Accounting", "ComprobantesSATComparativo", this.Connection, this.Transaction);
            command.CommandTimeOut = 0;
            SearchManager.SearchParameterCollection collection = GetParameters(compania, fechaIni, fechaFin, tienePoliza, noTienePoliza, existeSiSatNoDorrivan, existeNoSatSiDorrivan, cancSiSatNoDorrivan, cancNoSatSiDorrivan, docEmitido, docRecibido, idBranch);

            foreach (SearchManager.SearchParameter parameter in collection)
            {
                command.Parameters.Add(parameter.Name, parameter.Type).Value = parameter.Value;
            }

            command.Parameters.Add("@Operacion", DbType.Int32).Value = 1;
            command.Parameters.Add("@Pagina", DbType.Int32).Value = DBNull.Value ;
            command.Parameters.Add("@NumRows", DbType.Int32).Value = DBNull.Value;

            if (conditions.Count > 0)
            {
                command.Parameters.Add("@Conditions", DbType.String).Value = GetSearchFilter(conditions, true);
            }

            return (int) command.GetScalar();
        }

        private SearchManager.SearchParameterCollection GetParameters(string compania, DateTime fechaIni, DateTime fechaFin, bool tienePoliza, bool noTienePoliza, bool existeSiSatNoDorrivan, bool existeNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan , bool docEmitido, bool docRecibido,int idBranch)
        {
            SearchManager.SearchParameterCollection parameters = new SearchManager.SearchParameterCollection();

            SearchManager.SearchParameter compParameter = new SearchManager.SearchParameter("@Compania", DbType.String);
            compParameter.Value = compania;
            parameters.Add(compParameter);

            SearchManager.SearchParameter fechaIniParameter = new SearchManager.SearchParameter("@FechaIni", DbType.DateTime);
            fechaIniParameter.Value = fechaIni;
            parameters.Add(fechaIniParameter);

            SearchManager.SearchParameter fechaFinParameter = new SearchManager.SearchParameter("@FechaFin", DbType.DateTime);
            fechaFinParameter.Value = fechaFin;
            parameters.Add(fechaFinParameter);

            SearchManager.SearchParameter tienePolizaParameter = new SearchManager.SearchParameter("@TienePoliza", DbType.Boolean);
            tienePolizaParameter.Value = tienePoliza;
            parameters.Add(tienePolizaParameter);

            SearchManager.SearchParameter noTienePolizaParameter = new SearchManager.SearchParameter("@NoTienePoliza", DbType.Boolean);
            noTienePolizaParameter.Value = noTienePoliza;
            parameters.Add(noTienePolizaParameter);

            SearchManager.SearchParameter existeSiSatNoDorrivanParameter = new SearchManager.SearchParameter("@ExistSiSatNoDorrivan", DbType.Boolean);
            existeSiSatNoDorrivanParameter.Value = existeSiSatNoDorrivan;
            parameters.Add(existeSiSatNoDorrivanParameter);

            SearchManager.SearchParameter existeNoSatSiDorrivanParameter = new SearchManager.SearchParameter("@ExistNoSatSiDorrivan", DbType.Boolean);
            existeNoSatSiDorrivanParameter.Value = existeNoSatSiDorrivan;
            parameters.Add(existeNoSatSiDorrivanParameter);

            SearchManager.SearchParameter cancSiSatNoDorrivanParameter = new SearchManager.SearchParameter("@CancSiSatNoDorrivan", DbType.Boolean);
            cancSiSatNoDorrivanParameter.Value = cancSiSatNoDorrivan;
            parameters.Add(cancSiSatNoDorrivanParameter);

            SearchManager.SearchParameter cancNoSatSiDorrivanParameter = new SearchManager.SearchParameter("@CancNoSatSiDorrivan", DbType.Boolean);
            cancNoSatSiDorrivanParameter.Value = cancNoSatSiDorrivan;
            parameters.Add(cancNoSatSiDorrivanParameter);

            SearchManager.SearchParameter branchParameter = new SearchManager.SearchParameter("@IdSucursal", DbType.Int32);
            branchParameter.Value = idBranch;
            parameters.Add(branchParameter);

            SearchManager.SearchParameter DocEmitido = new SearchManager.SearchParameter("@DocEmitido", DbType.Boolean);
            DocEmitido.Value = docEmitido;
            parameters.Add(DocEmitido);

            SearchManager.SearchParameter DocRecibido = new SearchManager.SearchParameter("@DocRecibido", DbType.Boolean);
            DocRecibido.Value = docRecibido;
            parameters.Add(DocRecibido);

            return parameters;
        }

        private string GetSearchFilter(SearchConditionCollection conditions, bool includeWhereClause)
        {
            if (conditions == null || conditions.Count == 0)
                return string.Empty;

            List<string> list = new List<string>();
            int index = 0;
            StringBuilder filter = new StringBuilder();

            if (includeWhereClause)
                filter.Append(" WHERE ");

            for (int i = 0; i < conditions.Count; i++)
            {
                SearchCondition condition = conditions[i];

                if (i > 0)
                    filter.Append(" AND ");

                if (list.Contains(condition.Field))
                {
                    filter.Append(condition.ToString() + (index + 1).ToString());
                    index++;
                }
                else
                {
                    string condicion = condition.ToString();

                    if (condition.ValueType.Name == "String")
                    {
                        // Text becomes a quoted prefix pattern with inner quotes doubled: field
                        // Serie with value A'B turns "@Serie" into 'A''B%'.
                        condicion = condicion.Replace("@" + condition.Field, "'" + Convert.ToString(condition.Value).Replace("'", "''") + "%'");
                    }
                    else if (condition.ValueType == typeof(bool))
                    {
                        // Booleans become 1 or 0; any other type is inserted unquoted through its
                        // ToString().
                        condicion = condicion.Replace("@" + condition.Field, (bool)(condition.Value) ? "1" : "0");
                    }
                    else
                    {
                        condicion = condicion.Replace("@" + condition.Field, condition.Value.ToString());
                    }

                    filter.Append(condicion);
                    // Recording the field sends any later condition on the same field through the
                    // first branch instead of this substitution.
                    list.Add(condition.Field);
                }
            }

            return filter.ToString();
        }

        /// <summary>
        /// Joins sort entries with commas, each rendered by its own ToString(), after " ORDER BY "
        /// when requested. A null or empty collection returns " ORDER BY 1 DESC" whatever
        /// includeOrderByClause says; Search calls it only when at least one entry exists.
        /// </summary>
        private string GetSortOrder(SortOrderCollection order, bool includeOrderByClause)
        {
            if (order != null && order.Count > 0)
            {
                StringBuilder orderBy = new StringBuilder();
                
                if (includeOrderByClause)
                    orderBy.Append(" ORDER BY ");

                for (int i = 0; i < order.Count; i++)
                {
                    SortOrder sortValue = order[i];

                    if (i > 0)
                        orderBy.Append(",");

                    orderBy.Append(sortValue.ToString());
                }
                return orderBy.ToString();
            }
            else
                return " ORDER BY 1 DESC";
        }

        #endregion

    }
}

/*
 * Manages application records in the Maintenance schema, their versions, configuration links and
 * policy links, and turns version links and configuration sets into encrypted QR images. Reads use
 * SQL functions and writes use stored procedures, all on the service's Connection and Transaction.
 * Those are also handed to each nested FileService, ConfiguracionService and PoliticaService. A
 * version row stores its file as a GUID string, which FileService resolves on load and which is
 * deleted with the version. Update saves the application first, then applies the State-tagged
 * version, configuration and policy changes. The QR methods encrypt a text payload, render it as
 * JPEG and return a temporary file's URI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Text;
using System.Security.Cryptography;

using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using static Miratix.Kernel.Server;
using Miratix.Business.Utils.Barcode;
using Newtonsoft.Json.Linq;

namespace Miratix.Business.Mantenimiento
{
    public class AplicacionService : CatalogService<AplicacionInfo>
    {
        #region Methods
        #region Data Loader
        /// <summary>
        /// Builds an encrypted download link for one version. The row from
        /// fxAplicacionesVersionesSEL supplies the package name and the file GUID, FileService
        /// resolves the file, and the file URI is appended to the configured hosting URL.
        /// LoadLinkVersionQr calls this to get the text it encodes.
        /// </summary>
        public string LoadLinkVersion(int idAplicacionVersion)
        {
            try
            {
                var function = new FunctionSQL("Maintenance", "fxAplicacionesVersionesSEL", this.Connection, this.Transaction);
                function.Parameters.Add("@ID", DbType.Int32).Value = idAplicacionVersion;

                var table = function.GetTable();                

                // Exactly one row is accepted; zero rows, or more than one, end in the not-found
                // BusinessException below.
                if (table.Rows.Count == 1)
                {                   
                    var row = table.Rows[0];                    
                    var item = new VersionItem();

                    item.ID = (int)row["ID"];
                    item.VersionAplicacion = (string)row["VersionAplicacion"];
                    item.Lanzamiento = (DateTimeOffset)row["Lanzamiento"];
                    item.Opcional = (bool)row["Opcional"];


                    var Package = (string)row["Package"];
                    var Aplicacion = (string)row["Aplicacion"];

                    var aplicacionFileID = Guid.Empty;

                    // The stored file reference is resolved only when it parses as a GUID and is
                    // not the empty GUID; otherwise item.Aplicacion keeps the value it had after
                    // construction.
                    if (Guid.TryParse(Aplicacion, out aplicacionFileID)) // Validar que el valor obtenido es un GUID válido
                    {
                        if (aplicacionFileID.ToString() != Guid.Empty.ToString()) // Validar que no sea un GUID vacío
                        {
                            // Se recupera el archivo y se guarda en la propiedad Aplicacion                        
                            var fileService = new FileService(this.SessionID, this.Connection, this.Transaction);
                            item.Aplicacion = fileService.Load(aplicacionFileID);
                        }
                    }

                    string fileUri = item.Aplicacion.FileUri;
                    // The hosting URL and the encryption key are read from the same configuration
                    // section on every call; the URL and the file URI are joined with a single '/'
                    // added between them.
                    string url = Configuration.GetValue("Configuracion/Matenimiento", "HostingUrl");
                    string secretKey = Configuration.GetValue("Configuracion/Matenimiento", "SecretKey");

                    // The plaintext is the package name, a comma, then the full file address: for
                    // Package 'P', HostingUrl 'H' and FileUri 'F' it is 'P,H/F'. The fully
                    // qualified call uses the kernel CryptManager, not the private
                    // EncryptLowSecurity of this class, and the key is the configured SecretKey.
                    return Miratix.Kernel.Security.CryptManager.EncryptLowSecurity(Package + "," + url + "/" + fileUri, secretKey);
                }
                else
                {
                    throw new BusinessException("No se encontró la versión");
                }
            }                
            catch (BusinessException bex)
            {
                // A BusinessException, such as the not-found case above, is rethrown as it is. Any
                // other failure (missing column, bad cast, configuration or file error) is wrapped
                // in a new BusinessException with the original as inner exception.
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la versión", ex);
            }
        }

        /// <summary>
        /// Renders the encrypted link from LoadLinkVersion as a QR code, encodes it as JPEG and
        /// saves it through FileService as a temporary file; the caller gets only the stored file's
        /// URI. Business errors from LoadLinkVersion pass through unchanged, and other errors are
        /// wrapped as in that method.
        /// </summary>
        public string LoadLinkVersionQr(int idAplicacionVersion)
        {
            try
            {
                var configuracion = this.LoadLinkVersion(idAplicacionVersion);

                var bitmapImage = CodeGenerator.GenerateQrCode(configuracion);

                System.IO.MemoryStream stream = new System.IO.MemoryStream();

                bitmapImage.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                // ToArray copies the encoded image bytes out before the stream is closed and
                // disposed.
                byte[] arreglo = stream.ToArray();
                stream.Close();
                stream.Dispose();

                var fileService = new FileService(this.SessionID, this.Connection, this.Transaction);

                var file = new TemporaryFileInfo();
                file.Content = arreglo;
                // The temporary file is tagged with content type 'images' and extension 'jpg',
                // matching the JPEG format chosen for Save above.
                file.ContentType = "images";
                file.Extension = "jpg";

                var temporalFileInfo = fileService.Save(file);

                return temporalFileInfo.FileUri;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la versión", ex);
            }
        }

        /// <summary>
        /// Produces a QR image for an application's configurations. The payload is the encrypted
        /// JSON from LoadFileConfiguracionesJson under the caller-supplied key. It is rendered with
        /// CodeGenerator.GenerateQrCodeZxing rather than the GenerateQrCode used for version links,
        /// then stored as a temporary JPEG like in LoadLinkVersionQr. The result is a FileLink
        /// whose Uri alone is filled.
        /// </summary>
        public FileLink LoadFileConfiguracionesQr(List<AplicacionConfiguracionItem> configuraciones, string key)
        {
            try
            {
                // Lista de configuraciones con key, value
                var content = LoadFileConfiguracionesJson(configuraciones, key);

                var bitmapImage = CodeGenerator.GenerateQrCodeZxing(content);

                System.IO.MemoryStream stream = new System.IO.MemoryStream();

                bitmapImage.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                byte[] arreglo = stream.ToArray();
                stream.Close();
                stream.Dispose();

                var fileService = new FileService(this.SessionID, this.Connection, this.Transaction);

                var file = new TemporaryFileInfo();
                file.Content = arreglo;
                file.ContentType = "images";
                file.Extension = "jpg";

                var temporalFileInfo = fileService.Save(file);

                var fileLink = new FileLink();

                fileLink.Uri = temporalFileInfo.FileUri;

                return fileLink;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al generar qr de configuraciones", ex);
            }
        }

        /// <summary>
        /// Serializes the configurations flagged EnviarQr into a JSON array of key/value objects
        /// and encrypts it with the private EncryptLowSecurity. For an item with KeyConfiguracion
        /// 'K', DataType 'int' and DefaultValue '15', the element is {"key": "K", "value": 15},
        /// with the value typed by GetValue rather than left as text. An empty or fully unflagged
        /// list still yields an encrypted empty array.
        /// </summary>
        private string LoadFileConfiguracionesJson(List<AplicacionConfiguracionItem> configuraciones, string key)
        {
            JArray jConfiguraciones = new JArray();

            // Only the configuration's default value is sent; the key, default value and data type
            // all come from item.Configuracion, which getConfiguraciones fills with the
            // configuration detail.
            configuraciones.Where(c => c.EnviarQr == true).ToList().ForEach(item =>
            {
                var jItem = new JObject();
                jItem.Add(new JProperty("key", item.Configuracion.KeyConfiguracion));
                jItem.Add(new JProperty("value", GetValue(item.Configuracion.DefaultValue, item.Configuracion.DataType)));

                jConfiguraciones.Add(jItem);
            });

            // JArray.ToString() writes indented JSON, so the encrypted text contains the line
            // breaks and spaces of that formatting.
            string param = EncryptLowSecurity(jConfiguraciones.ToString(), key);                        

            return param;
        }

        /// <summary>
        /// Converts a stored text value to the type named by DataType, which must be one of the six
        /// exact lowercase names below. A text that does not parse gives the type's default instead
        /// of an error: 'int' with '12' returns 12 and with '12a' returns 0; 'boolean' with 'True'
        /// returns true and with 'yes' returns false.
        /// </summary>
        private object GetValue(string value, string type)
        {
            switch (type)
            {
                case "string":
                    return value.ToString();
                case "int":
                    int iVal = 0;
                    int.TryParse(value, out iVal);
                    return iVal;
                // double and float are parsed with TryParse under the current culture, so the
                // accepted decimal separator depends on the server's culture settings.
                case "double":
                    double dVal = 0;
                    double.TryParse(value, out dVal);
                    return dVal;
                case "long":
                    long lVal = 0;
                    long.TryParse(value, out lVal);
                    return lVal;
                case "float":
                    float fVal = 0;
                    float.TryParse(value, out fVal);
                    return fVal;
                case "boolean":
                    bool bVal = false;
                    bool.TryParse(value, out bVal);
                    return bVal;
                // Any other DataType, including a different casing such as 'Int', throws a plain
                // Exception, which LoadFileConfiguracionesQr wraps into a BusinessException.
                default:
                    throw new Exception("Error al convertir el tipo de dato");
            }
        }

        /// <summary>
        /// Encripta un texto, convirtiéndolo en una representación en Base64
        /// </summary>
        private static string EncryptLowSecurity(string text, string key)
        {
            try
            {
                // The Triple DES key is the 16-byte MD5 hash of the UTF-8 key text, which Triple
                // DES accepts as a two-part key, so any key text of any length yields a key of
                // valid size.
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
                byte[] keyBytes = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                md5.Clear();

                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();

                tripleDes.Key = keyBytes;
                // ECB mode uses no IV, so the same text and key always produce the same Base64
                // string. PKCS7 pads the input to the 8-byte block size: 20 bytes of text become
                // 24 bytes of ciphertext and 32 Base64 characters.
                tripleDes.Mode = CipherMode.ECB;
                tripleDes.Padding = PaddingMode.PKCS7;

                ICryptoTransform transformer = tripleDes.CreateEncryptor();
                byte[] result = transformer.TransformFinalBlock(bytes, 0, bytes.Length);
                tripleDes.Clear();

                return Convert.ToBase64String(result, 0, result.Length);
            }
            catch (Exception)
            {
                // Any failure in this method is replaced by an Exception with a fixed message and
                // no inner exception.
                throw new Exception("Error al encriptar el texto");
            }
        }

        /// <summary>
        /// Looks up the ID of the version with this version text within one application, returning
        /// 0 when the function gives null or DBNull. UpdateVersion uses it to reject duplicate
        /// version texts. Here every failure is wrapped in a new BusinessException, with no
        /// BusinessException pass-through.
        /// </summary>
        public int GetVersionID(int idAplicacion, string versionAplicacion)
        {
            try
            {
                var function = new FunctionSQL("Maintenance", "fxAplicaiconesVersionesID", this.Connection, this.Transaction);

                function.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;
                function.Parameters.Add("@VersionAplicacion", DbType.String).Value = versionAplicacion;

                var result = function.GetScalar();
                return (result == null || result == DBNull.Value) ? 0 : (int)result;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar la versión de la aplicación", ex);
            }
        }

        /// <summary>
        /// Lists an application's versions, one VersionItem per row of fxAplicacionesVersiones; an
        /// empty result gives an empty list. Each row's file is resolved with the same GUID checks
        /// as in LoadLinkVersion, with a new FileService for each row that needs one. Any failure,
        /// including a BusinessException from FileService, is wrapped.
        /// </summary>
        public List<VersionItem> LoadVersiones(int idAplicacion)
        {
            try
            {
                var function = new FunctionSQL("Maintenance", "fxAplicacionesVersiones", this.Connection, this.Transaction);

                function.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;

                var table = function.GetTable();

                var versiones = new List<VersionItem>();

                foreach (DataRow row in table.Rows)
                {
                    VersionItem item = new VersionItem();

                    item.ID = (int)row["ID"];
                    item.VersionAplicacion = (string)row["VersionAplicacion"];
                    item.Lanzamiento = (DateTimeOffset)row["Lanzamiento"];
                    item.Opcional = (bool)row["Opcional"];                                                           

                    var Aplicacion = (string)row["Aplicacion"];

                    var aplicacionFileID = Guid.Empty;

                    if (Guid.TryParse(Aplicacion, out aplicacionFileID)) // Validar que el valor obtenido es un GUID válido
                    {
                        if (aplicacionFileID.ToString() != Guid.Empty.ToString()) // Validar que no sea un GUID vacío
                        {
                            // Se recupera el archivo y se guarda en la propiedad Aplicacion                        
                            var fileService = new FileService(this.SessionID, this.Connection, this.Transaction);
                            item.Aplicacion = fileService.Load(aplicacionFileID);
                        }
                    }

                    versiones.Add(item);
                }

                return versiones;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar las versiones de la aplicacion", ex);
            }
        }

        /// <summary>
        /// Inserts or updates one version of an application and returns the same item with its ID
        /// set from the stored procedure's output.
        /// </summary>
        public VersionItem UpdateVersion(int idAplicacion, VersionItem item)
        {
            try
            {
                var versionAplicacionID = this.GetVersionID(idAplicacion, item.VersionAplicacion);

                // A version text already used by another version is rejected. With item.ID 0 and
                // version '1.2' stored as ID 7 the check throws, while item.ID 7 editing itself
                // passes because the found ID equals its own.
                if (versionAplicacionID != 0 && versionAplicacionID != item.ID)
                {
                    throw new BusinessException(string.Format("La versión {0} ya se encuentra registrada", item.VersionAplicacion));
                }

                var fileService = new FileService(this.SessionID, this.Connection, this.Transaction);

                // Only a new file is uploaded. It is marked with owner 'maintenance-aplicaciones'
                // and content type 'apk', then saved, and the saved result replaces
                // item.Aplicacion so that its ID is the one written to @Aplicacion below as a
                // string.
                if (item.Aplicacion.IsNew())
                {
                    item.Aplicacion.Owner = "maintenance-aplicaciones";
                    item.Aplicacion.ContentType = "apk";
                    item.Aplicacion = fileService.Save(item.Aplicacion);
                }

                var storedProcedure = new StoredProcedure("Maintenance", "AplicacionesVersionesINS", this.Connection, this.Transaction);

                // @ID is input and output: the current item.ID is sent, and the value the
                // procedure leaves in it is read back after Execute and assigned to item.ID.
                storedProcedure.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = item.ID;
                storedProcedure.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;
                storedProcedure.Parameters.Add("@VersionAplicacion", DbType.String).Value = item.VersionAplicacion;
                storedProcedure.Parameters.Add("@Lanzamiento", DbType.DateTimeOffset).Value = item.Lanzamiento;
                storedProcedure.Parameters.Add("@Aplicacion", DbType.String).Value = item.Aplicacion.ID.ToString();
                storedProcedure.Parameters.Add("@Opcional", DbType.Boolean).Value = item.Opcional;
                storedProcedure.Parameters.Add("@UserUpdate", DbType.Int32).Value = this.Session.User.Identity;

                storedProcedure.Execute();

                item.ID = (int)storedProcedure.Parameters["@ID"].Value;

                return item;
            }
            catch (BusinessException bex)
            {
                throw bex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar la versión", ex);
            }
        }

        /// <summary>
        /// Deletes a version through AplicacionesVersionesDEL and then removes its stored file; the
        /// procedure's scalar result is taken as the version's file reference string.
        /// </summary>
        public void DeleteVersion(int idVersion)
        {
            try
            {
                var storedProcedure = new StoredProcedure("Maintenance", "AplicacionesVersionesDEL", this.Connection, this.Transaction);

                storedProcedure.Parameters.Add("@ID", DbType.Int32).Value = idVersion;

                object aplicacionID = storedProcedure.GetScalar();

                // A null scalar passes this DBNull check but casts to a null string, which
                // IsNullOrEmpty then skips. A text that is not a GUID leaves fileId empty. In both
                // cases no file is touched.
                if (aplicacionID != DBNull.Value)
                {
                    var aplicacionFileID = (String)aplicacionID;

                    // Eliminar el archivo del apk, que estaba guardado en el sistema de archivos
                    if (!String.IsNullOrEmpty(aplicacionFileID))
                    {
                        Guid fileId = Guid.Empty;
                        Guid.TryParse(aplicacionFileID, out fileId);

                        if (fileId != Guid.Empty)
                        {
                            var fileService = new FileService(this.SessionID, this.Connection, this.Transaction);

                            // The file is deleted only if FileService reports that it exists, so a
                            // version whose file is already gone still deletes without error.
                            if (fileService.Exists(fileId)) fileService.Delete(fileId);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al eliminar la versión", ex);
            }
        }

        /// <summary>
        /// Loads the configuration links of an application, then fills each item's Configuracion in
        /// place through ConfiguracionService.GetDetail with status checking off, one detail query
        /// per link. Any failure is wrapped in a BusinessException, so a list is returned only when
        /// every detail loaded.
        /// </summary>
        public List<AplicacionConfiguracionItem> getConfiguraciones(int idAplicacion)
        {
            var configuraciones = new List<AplicacionConfiguracionItem>();

            try
            {
                var function = new FunctionSQL("Maintenance", "fxAplicacionesConfiguraciones", this.Connection, this.Transaction);

                function.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;

                var table = new DataTable();
                function.Fill(table);

                configuraciones = DataTableUtils.ToList<AplicacionConfiguracionItem>(table);

                ConfiguracionService configuracionService = new ConfiguracionService(this.SessionID, this.Connection, this.Transaction);

                configuraciones.ForEach(i =>
                {
                    configuracionService.GetDetail(i.IdConfiguracion,i.Configuracion,false);
                });
                                
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar configuraciones.", ex);
            }

            return configuraciones;
        }

        /// <summary>
        /// Applies the State flags of a configuration list to the application's links: DELETED
        /// items go through AplicacionesConfiguracionesDEL first, then ADDED and MODIFIED items
        /// through AplicacionesConfiguracionesUPD, and items with any other State are skipped. Only
        /// the two IDs and the user are sent, so configuration values are not written here. Because
        /// deletes run first, an ID listed once as DELETED and once as ADDED ends with the UPD call
        /// last.
        /// </summary>
        public void ConfiguracionesUpdate(int idAplicacion, List<AplicacionConfiguracionItem> configuraciones)
        {
            try
            {                                   
                configuraciones.FindAll(i => i.State == "DELETED").ToList().ForEach(i =>
                {
                    var storedProcedure = new StoredProcedure("Maintenance", "AplicacionesConfiguracionesDEL", this.Connection, this.Transaction);

                    storedProcedure.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;
                    storedProcedure.Parameters.Add("@IdConfiguracion", DbType.Int32).Value = i.IdConfiguracion;

                    storedProcedure.Execute();
                });

                configuraciones.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ToList().ForEach(i =>
                {
                    var storedProcedure = new StoredProcedure("Maintenance", "AplicacionesConfiguracionesUPD", this.Connection, this.Transaction);

                    storedProcedure.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;
                    storedProcedure.Parameters.Add("@IdConfiguracion", DbType.Int32).Value = i.IdConfiguracion;
                    storedProcedure.Parameters.Add("@UserUpdate", DbType.String).Value = this.Session.User.Identity;

                    storedProcedure.Execute();
                });

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar las configuraciones.", ex);
            }
        }

        /// <summary>
        /// Loads the policy links of an application and fills each item's Politica in place through
        /// PoliticaService.GetDetail, following the same pattern and failure handling as
        /// getConfiguraciones.
        /// </summary>
        public List<AplicacionPoliticaItem> getPoliticas(int idAplicacion)
        {
            var politicas = new List<AplicacionPoliticaItem>();

            try
            {
                var function = new FunctionSQL("Maintenance", "fxAplicacionesPoliticas", this.Connection, this.Transaction);

                function.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;

                var table = new DataTable();
                function.Fill(table);

                politicas = DataTableUtils.ToList<AplicacionPoliticaItem>(table);

                PoliticaService politicaService = new PoliticaService(this.SessionID, this.Connection, this.Transaction);

                politicas.ForEach(i =>
                {
                    politicaService.GetDetail(i.IdPolitica, i.Politica, false);
                });

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al listar politicas.", ex);
            }

            return politicas;
        }

        /// <summary>
        /// Uses the same two-pass State handling as ConfiguracionesUpdate for policy links: DELETED
        /// items via AplicacionesPoliticasDEL, then ADDED and MODIFIED via
        /// AplicacionesPoliticasUPD, with other states skipped.
        /// </summary>
        public void PoliticasUpdate(int idAplicacion, List<AplicacionPoliticaItem> politicas)
        {
            try
            {
                politicas.FindAll(i => i.State == "DELETED").ToList().ForEach(i =>
                {
                    var storedProcedure = new StoredProcedure("Maintenance", "AplicacionesPoliticasDEL", this.Connection, this.Transaction);

                    storedProcedure.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;
                    storedProcedure.Parameters.Add("@IdPolitica", DbType.Int32).Value = i.IdPolitica;

                    storedProcedure.Execute();
                });

                politicas.FindAll(i => i.State == "ADDED" || i.State == "MODIFIED").ToList().ForEach(i =>
                {
                    var storedProcedure = new StoredProcedure("Maintenance", "AplicacionesPoliticasUPD", this.Connection, this.Transaction);

                    storedProcedure.Parameters.Add("@IdAplicacion", DbType.Int32).Value = idAplicacion;
                    storedProcedure.Parameters.Add("@IdPolitica", DbType.Int32).Value = i.IdPolitica;
                    storedProcedure.Parameters.Add("@UserUpdate", DbType.String).Value = this.Session.User.Identity;

                    storedProcedure.Execute();
                });

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al actualizar las politicas.", ex);
            }
        }
        #endregion
        #endregion
        #region Constructors
        /// <summary>
        /// Binds the catalog to the Maintenance schema and the Aplicaciones name, and keeps the
        /// connection and transaction that every query and nested service in this class reuses.
        /// </summary>
        public AplicacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Maintenance", "Aplicaciones", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }

        /// <summary>
        /// The shorter constructors pass null for the transaction, and then also for the
        /// connection.
        /// </summary>
        public AplicacionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        {
        }

        public AplicacionService(Guid sessionID)
            : this(sessionID, null)
        {
        }
        #endregion
        #region Constructors for mock

        /// <summary>
        /// Mock constructor: empty session GUID, no connection or transaction.
        /// </summary>
        internal AplicacionService()
            : this(Guid.Empty)
        {
        }

        #endregion
        #region CatalogService<AplicacionInfo> Members

        /// <summary>
        /// After the base call, the application's own columns are read from ItemInfo, then
        /// versions, configurations and policies are loaded by three further queries. The
        /// IdSistemaOperativo cast throws if that column is DBNull.
        /// </summary>
        public override void GetDetail(int idAplicacion, AplicacionInfo aplicacion, bool checkStatus)
        {
            base.GetDetail(idAplicacion, aplicacion, checkStatus);
            aplicacion.Nombre = ItemInfo["Nombre"].ToString();
            aplicacion.Package = ItemInfo["Package"].ToString();
            aplicacion.IdSistemaOperativo = (int)ItemInfo["IdSistemaOperativo"];
            aplicacion.Versiones = this.LoadVersiones(idAplicacion);
            aplicacion.Configuraciones = this.getConfiguraciones(idAplicacion);
            aplicacion.Politicas = this.getPoliticas(idAplicacion);
        }

        /// <summary>
        /// Adds the application's own columns to SPUpdate before the base Update call, then
        /// processes versions with info.Identity, the identity the base call returns, so a newly
        /// created application's versions are tied to its new ID.
        /// </summary>
        public override AplicacionInfo Update(AplicacionInfo aplicacion)
        {
            SPUpdate.Parameters.Add("@Nombre", DbType.String).Value = aplicacion.Nombre;
            SPUpdate.Parameters.Add("@Package", DbType.String).Value = aplicacion.Package;
            SPUpdate.Parameters.Add("@IdSistemaOperativo", DbType.Int32).Value = aplicacion.IdSistemaOperativo;

            var info = base.Update(aplicacion);

            // Versions flagged DELETED are removed before ADDED or MODIFIED ones are saved. A
            // duplicate version text makes UpdateVersion throw after base.Update has already run.
            aplicacion.Versiones.Where(version => version.State == "DELETED").ToList()?.ForEach(item => this.DeleteVersion(item.ID));
            aplicacion.Versiones.Where(version => version.State == "ADDED" || version.State == "MODIFIED").ToList()?.ForEach(item => this.UpdateVersion(info.Identity, item));            
            // The reloaded version list, with the IDs and files the database now holds, is set on
            // the returned info, not on the aplicacion argument.
            info.Versiones = this.LoadVersiones(info.Identity);

            // Configuration and policy links are taken from the aplicacion argument and written
            // after the versions.
            this.ConfiguracionesUpdate(info.Identity, aplicacion.Configuraciones);
            this.PoliticasUpdate(info.Identity, aplicacion.Politicas);

            return info;
        }

        protected override bool ValidateInfo(AplicacionInfo aplicacion)
        {
            return base.ValidateInfo(aplicacion);
        }

        /// <summary>
        /// Returns a new, unsaved AplicacionInfo without touching the database.
        /// </summary>
        public override AplicacionInfo Create()
        {
            return new AplicacionInfo();
        }

        #endregion
    }
}

/*
 * Keeps file content on disk under Server.FileServerPath and indexes each saved file with a
 * database row. Save(FileInfo) checks its input, gives the file a new GUID, builds a
 * content-type/owner/guid.ext path, creates any missing folders, writes the bytes and then inserts
 * the row through ArchivoINS. Load reads that row back through fxArchivoSEL, and Update,
 * GetContent and Delete all locate the physical file through the path Load returns. Temporary
 * files go into the _temp_ folder with no database row, and DeleteExpiredTemporaryFiles later
 * removes the old ones. The extraction methods unpack zip content in memory and return FileInfo
 * objects that have not been saved.
 */
using System;
using System.Data;
using System.IO;
using Newtonsoft.Json.Linq;
using Chilkat;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel.Tracing;

namespace Miratix.Kernel.Business
{
	/// <summary>
	/// Servicio que manipula todo lo relacionado con el repositorio de archivos en el servidor.
	/// Este sevicio no escoge MIME Types a cambio simplemente guarda la arbitrariedad
	/// </summary>
	public class FileService : Service
	{		
		/// <summary>
		/// Every database call below runs on the Connection and Transaction passed here, so the
		/// caller decides whether index writes commit together with its other work.
		/// </summary>
		public FileService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
			: base(sessionID, connection, transaction)
		{

		}

		public FileService(Guid sessionID, IDbConnection connection)
			: this(sessionID, connection, null)
		{
		}

        /// <summary>
        /// With only a session ID, the base Service receives a null connection and a null
        /// transaction.
        /// </summary>
        public FileService(Guid sessionID)
            : this(sessionID, null)
        { }

        /// <summary>
        /// Clase requerida por O/R Mapper
        /// </summary>
		internal FileService() : base(Guid.Empty, null, null)
		{

		}

        /// <summary>
        /// Name of the temporary folder under the file server root; it is also the first segment of
        /// each temporary file's Uri.
        /// </summary>
        private const string TEMP_FOLDER = "_temp_";
        // Separador de carpetas del sistema en que corre el servidor (el código original usaba "\\")
        private static readonly string PathSeparator = Path.DirectorySeparatorChar.ToString();

        /// <summary>
        /// Writes the bytes to the temporary folder and returns a new TemporaryFileInfo with a
        /// fresh ID; no database row is written. Example: an empty Extension with ContentType "pdf"
        /// gives the Uri "_temp_/&lt;guid&gt;.pdf".
        /// </summary>
        public TemporaryFileInfo Save(TemporaryFileInfo temporaryFile)
        {
            #region Validar

            // These checks sit outside the try block, so their BusinessException reaches the
            // caller without the outer "Error al guardar..." wrapper.
            if (temporaryFile.ID != Guid.Empty)
                throw new BusinessException("El archivo ya se encuentra en el servidor de archivos");

            if (temporaryFile.ContentType.Trim() == string.Empty)
                throw new BusinessException("No se especificó el tipo de contenido del archivo.");

            #endregion

            TemporaryFileInfo info = new TemporaryFileInfo();
            try
            {

                info.ID = System.Guid.NewGuid();
                // A caller-supplied extension wins after it is lowercased and trimmed; only a
                // blank one falls back to the extension derived from the content type.
                string fileExt = temporaryFile.Extension.ToLower().Trim();
                if (fileExt == string.Empty)
                {
                    fileExt = GetFileExtension(temporaryFile.ContentType);

                }

                info.Extension = fileExt;
                // The Uri always uses "/" as its separator, while FilePath below uses the server's
                // own directory separator.
                info.FileUri = TEMP_FOLDER + "/" + info.ID.ToString().ToLower() + "." + fileExt;
                info.Content = temporaryFile.Content;
                //Guardar el archivo físico

                string tempFolder = Server.FileServerPath + PathSeparator + TEMP_FOLDER;
                if (!Directory.Exists(tempFolder))
                    Directory.CreateDirectory(tempFolder);

                //String.Empty representa la raíz del file system
                info.FilePath = TEMP_FOLDER + PathSeparator + info.ID.ToString().ToLower() + "." + fileExt;
                // ResolveServerPath rejects any path that resolves outside the root. File.Create
                // overwrites an existing file, although a new GUID makes a name clash unlikely.
                using (FileStream fs = System.IO.File.Create(ResolveServerPath(info.FilePath)))
                {
                    fs.Write(temporaryFile.Content, 0, temporaryFile.Content.Length);
                }

            }
            catch (Exception ex)
            {
                // Any failure inside the try, including an I/O error, is wrapped with this message
                // and keeps the original as the inner exception.
                throw new BusinessException("Error al guardar el archivo temporal en el servidor de archivos.", ex);
            }

            return info;

        }

        /// <summary>
        /// Removes files in the temporary folder whose CreationTime is more than seven days before
        /// the current time.
        /// </summary>
        public void DeleteExpiredTemporaryFiles()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(Server.FileServerPath + PathSeparator + TEMP_FOLDER);
                // GetFiles reads the directory once, but the Where filter is lazy, so Count and
                // ToList each run it again over that array.
                IEnumerable<System.IO.FileInfo> expiredFiles = di.GetFiles().Where(f => f.CreationTime < DateTime.Now.AddDays(-7));
                int filesCount = expiredFiles.Count();
                if (filesCount > 0)
                {
                    // An event-log entry is written only when there is at least one file to
                    // delete.
                    EventLog.WriteEntry("Eliminando " + filesCount.ToString() + " archivos temporales expirados.", EventLogType.Information);
                    expiredFiles.ToList().ForEach(f => f.Delete());
                }
            }
            catch (Exception ex)
            {
                // A missing temporary folder makes GetFiles throw, and that error is also wrapped
                // here.
                throw new BusinessException("Error al eliminar los archivos temporales expirados.", ex);
            }
        }

        /// <summary>
        /// Maps a content type to a default extension. The match is exact and case-sensitive:
        /// "images" gives "gif", while "text", "binary", "generic", "PDF" or any other value gives
        /// "dat".
        /// </summary>
        private string GetFileExtension(string contentType)
        {
            switch (contentType)
            {
                case FileInfo.FileType.IMAGE:
                    return "gif";
                case FileInfo.FileType.PDF:
                    return "pdf";
                case FileInfo.FileType.XML:
                    return "xml";
                case FileInfo.FileType.EXCEL:
                    return "xlsx";
                default:
                    return "dat";
            }
        }

        /// <summary>
        /// Joins the relative path to the root, normalises both with GetFullPath, and throws unless
        /// the result lies under the root. Example: with root "/srv/files", the path
        /// "pdf/../../etc" resolves to "/etc", and "/etc/" does not start with "/srv/files/", so it
        /// throws. Adding the separator to both sides lets an empty relative path, which is the
        /// root itself, pass. It also stops a sibling folder such as "/srv/files2" from matching.
        /// The comparison ignores case.
        /// </summary>
        private string ResolveServerPath(string relativePath)
        {
            string root = Path.GetFullPath(Server.FileServerPath + PathSeparator);
            string full = Path.GetFullPath(Server.FileServerPath + PathSeparator + relativePath);
            if (!(full + PathSeparator).StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new BusinessException("La ruta del archivo está fuera del servidor de archivos: " + relativePath);
            return full;
        }

		/// <summary>
		/// Inserts the index row that Load and Exists later read through fxArchivoSEL. The Uri and
		/// the physical path are stored separately, so later methods never rebuild the path
		/// themselves.
		/// </summary>
		private void SaveDatabaseEntry(FileInfo file)
		{
			#region  FileServerDataSet.ArchivoINS

			try
			{	
				Miratix.Data.StoredProcedure cmd = new Miratix.Data.StoredProcedure("dbo", "ArchivoINS", Connection, Transaction);
				cmd.Parameters.Add("@IdArchivo", DbType.Guid).Value = file.ID;
				cmd.Parameters.Add("@Uri", DbType.String).Value = file.FileUri;
				cmd.Parameters.Add("@RutaFisica", DbType.String).Value = file.FilePath;				
				cmd.Parameters.Add("@Propietario", DbType.String).Value = file.Owner;
				cmd.Parameters.Add("@Extension", DbType.String).Value = file.Extension;
				cmd.Parameters.Add("@Tipo", DbType.String).Value = file.ContentType;

				cmd.Execute();
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al guardar la entrada del archivo en la base de datos.", ex);			
			}

			#endregion
		}

		/// <summary>
		/// Converts a Base64 string into a byte[]
		/// </summary>
		internal byte[] DecodeContent(string content)
		{
			#region Validar
			// Null or empty input yields null rather than an empty array, which makes
			// FileInfo.IsNew false for such content.
			if (content == null || content == string.Empty)
				return null;
			#endregion

			// Everything up to the first comma is dropped, so a data-URL prefix such as
			// "data:application/pdf;base64," is removed. Without a comma, IndexOf returns -1 and
			// Substring(0) keeps the whole string. Invalid Base64 makes FromBase64String throw
			// FormatException.
			int index = content.IndexOf(",");
			string base64 = content.Substring(index + 1);

			return Convert.FromBase64String(base64);
		}

		/// <summary>
		/// Converts a byte[] into a Base64 string 
		/// </summary>
		internal string EncodeContent(byte[] content)
		{
			// Null or empty content becomes an empty string instead of a Base64 value.
			if (content == null || content.Length == 0)
				return string.Empty;

			return Convert.ToBase64String(content);
		}

		/// <summary>
		/// Crea la instancia de archivo sin guardar el archivo en el servidor ni en la base de datos del FileServer
		/// </summary>
		public FileInfo Create(string json)
		{
			// The FileInfo is only populated from the JSON; nothing is written to disk or to the
			// database.
			FileInfo info = new FileInfo();
			try
			{
                JObject root = JObject.Parse(json);

				// A blank "_ID" means a new file. A missing key makes root["_ID"] null, so
				// ToString throws, and the catch below wraps that error.
				if(root["_ID"].ToString().Trim() == string.Empty)
					info.ID = System.Guid.Empty;
				else
					info.ID = Guid.Parse(root["_ID"].ToString());

				info.Owner = root["Owner"].ToString();
				info.ContentType = root["ContentType"].ToString();
				info.Extension = root["Extension"].ToString();
				info.FileUri = root["FileUri"].ToString();				
				// Content goes through DecodeContent, so both a bare Base64 string and a data URL
				// are accepted.
				info.Content = DecodeContent(root["Content"].ToString());				
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al deserializar el archivo desde JSON.", ex);
			}

			return info;
		}

		/// <summary>
		/// Guarda un archivo en el servidor FileServer. Crea un registro en la BD para mantener la indexación del archivo
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public FileInfo Save(FileInfo file)
		{
			#region Validar

			// Only a file without an ID can be saved, and both ContentType and Owner must be
			// non-blank because they become the first two folder names.
			if(file.ID != Guid.Empty)
				throw new BusinessException("El archivo ya se encuentra en el servidor de archivos");

			if (file.ContentType.Trim() == string.Empty)
				throw new BusinessException("No se especificó el tipo de contenido del archivo.");

			if (file.Owner.Trim() == string.Empty)
				throw new BusinessException("No se especificó el propietario del archivo.");

			#endregion

			/* NO VALIDAR QUE EL OWNER ESTE CATALOGADO PARA EVITAR QUE SE PERTURBE	
			 * LA REFERENCIA CON USUARIOS DESCONOCIDOS UN EJEMPLO ES EL CONSTANCIA.PDF		
			 * QUE SUBE UN CONTRIBUYENTE O CORREDOR A SERVICIO CORREDORES. */

			FileInfo info = new FileInfo(file.ContentType, file.Owner);
			try
			{
				#region Obtener Datos Generales

				
				// Example: ContentType "PDF", Owner "ABC" and an empty Extension. GetFileExtension
				// compares "PDF" case-sensitively and returns "dat", so the Uri becomes
				// "pdf/abc/<guid>.dat", and FilePath holds the same segments joined by the server
				// separator.
				info.ID = System.Guid.NewGuid();
				string fileExt = file.Extension.ToLower().Trim();
				if (fileExt == string.Empty)
					fileExt = GetFileExtension(file.ContentType);
				info.Extension = fileExt;
				info.FileUri = file.ContentType.ToLower() + "/" + file.Owner.ToLower() + "/" + info.ID.ToString().ToLower() + "." + fileExt;
				info.Content = file.Content;	
				
				#endregion

				#region Guardar el archivo físico

				//Carpeta que indica el TIPO de archivo (imagen, pdf, etc)
				string typeFolder = ResolveServerPath(file.ContentType.ToLower());
				// The type folder is created before the owner folder inside it. Each path passes
				// through ResolveServerPath, so an owner containing ".." cannot reach a folder
				// outside the root.
				if (!Directory.Exists(typeFolder))
					Directory.CreateDirectory(typeFolder);

				//Carpeta que corresponde al PROPIETARIO del archivo
				string ownerFolder = ResolveServerPath(file.ContentType.ToLower() + PathSeparator + file.Owner.ToLower());
				if (!Directory.Exists(ownerFolder))
					Directory.CreateDirectory(ownerFolder);	


				//String.Empty representa la raíz del file system
				info.FilePath = file.ContentType.ToLower() + PathSeparator + file.Owner.ToLower() + PathSeparator + info.ID.ToString().ToLower() + "." + fileExt ;
				using (FileStream fs = System.IO.File.Create(ResolveServerPath(info.FilePath)))
				{
					fs.Write(file.Content, 0, file.Content.Length);
				}
				// The index row is inserted only after the bytes have been written. At that point
				// info already holds its ID, Uri, FilePath, extension, owner and content type.
				SaveDatabaseEntry(info);

				#endregion
				
			}
			catch (Exception ex)
			{
                throw new BusinessException("Error al guardar el archivo en el servidor de archivos", ex);			
			}

			return info;
		}

		/// <summary>
		/// Sobreescribe el contenido actual de un archivo
		/// </summary>
		/// <param name="fileID"></param>
		/// <param name="content"></param>
		public void Update(Guid fileID, byte[] content)
		{
			try
			{
				// An empty GUID is rejected before any query runs. The not-found BusinessException
				// is thrown inside the try, so it reaches the caller wrapped a second time.
				if(fileID != Guid.Empty && Exists(fileID))
				{
					FileInfo info =  Load(fileID);

					// FileMode.Create truncates and rewrites the file at its stored path. The
					// file's ID, Uri and database row stay unchanged.
					using (FileStream fs = System.IO.File.Open(
						Server.FileServerPath + PathSeparator + info.FilePath,
						FileMode.Create))
					{
						fs.Write(content, 0, content.Length);
					}	
				
					
				}else
					throw new BusinessException("No se encontró el archivo con ID: " + fileID.ToString());
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al actualizar el archivo: " + fileID.ToString(), ex);
			}		
		}

		/// <summary>
		/// Runs the same lookup as Load and returns true when at least one row comes back.
		/// </summary>
		public bool Exists(Guid fileID)
		{
			try
			{
				Miratix.Data.FunctionSQL cmd = new Miratix.Data.FunctionSQL("dbo", "fxArchivoSEL", Connection, Transaction);
				cmd.Parameters.Add("@IdArchivo", DbType.Guid).Value = fileID;
				DataTable dt = cmd.GetTable();
				
				return dt.Rows.Count > 0;
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al determinar la existencia del archivo: " + fileID.ToString(), ex);
			}
		}

		/// <summary>
		/// Carga la información del archivo desde FileServer
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		public FileInfo Load(Guid fileID)
		{
			// Only the first returned row is used, and Content is not loaded; GetContent reads the
			// bytes separately.
			FileInfo info = new FileInfo();
			try
			{
				Miratix.Data.FunctionSQL cmd = new Miratix.Data.FunctionSQL("dbo", "fxArchivoSEL", Connection, Transaction);
				cmd.Parameters.Add("@IdArchivo", DbType.Guid).Value = fileID;
				DataTable dt = cmd.GetTable();

				if(dt.Rows.Count > 0)
				{
					DataRow row = dt.Rows[0];
					info.ID = fileID;
					info.FilePath = row["RutaFisica"].ToString();
					info.FileUri = row["Uri"].ToString();
					info.Owner = row["Propietario"].ToString();
					info.Extension = row["Extension"].ToString();
					info.ContentType = row["Tipo"].ToString();
				}
				else	
					throw new BusinessException("No se encontró un archivo con el identificador: " + fileID.ToString());

			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar la información del archivo.", ex);		
			}
			return info;
		}

		/// <summary>
		/// Carga el contenido del archivo en un array de bytes. Funciona sólo si el servicio tiene acceso al file system de File Server, es decir,
		/// si File Server está montado en la red.
		/// </summary>
		/// <param name="fileID"></param>
		/// <returns></returns>
		public byte[] GetContent(Guid fileID)
		{
			byte[] buff;
			try
			{
				FileInfo info = Load(fileID);
				// The file opens read-only with FileShare.Read, so other readers may open it at
				// the same time. The buffer is sized from the stream length cast to int.
				using (FileStream fs = System.IO.File.Open(
					Server.FileServerPath + PathSeparator + info.FilePath,
					FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					buff = new byte[fs.Length];
					fs.Read(buff, 0, (int)fs.Length);
				}
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al cargar el contenido del archivo: " + fileID.ToString(), ex);
			}
			return buff;
		}

		/// <summary>
		/// Elimina el archivo del repositorio físico y de la base de datos
		/// </summary>
		/// <param name="fileID"></param>
		public void Delete(Guid fileID)
		{
			try
			{
				FileInfo info = Load(fileID);

				#region Eliminar registro de la BD

				// The database row is removed before the physical file. If deleting the file then
				// fails, the row deletion is undone only if the caller rolls back its Transaction.
				Miratix.Data.StoredProcedure cmd = new Miratix.Data.StoredProcedure("dbo", "ArchivoDEL", Connection, Transaction);
				cmd.Parameters.Add("@IdArchivo", DbType.Guid).Value = fileID;
				cmd.Execute();

				#endregion

				#region Eliminar archivo físico

				System.IO.File.Delete(Server.FileServerPath + PathSeparator + info.FilePath);
				


				#endregion
			}
			catch (Exception ex)
			{
				throw new BusinessException("Error al eliminar el archivo: " + fileID.ToString(), ex);
			}
		}

        /// <summary>
        /// Unlocks the zip component, opens the archive from Content in memory, and walks every
        /// entry matching one wildcard pattern. Each entry becomes an unsaved FileInfo typed as
        /// XML. Its Extension comes from Path.GetExtension and keeps the leading dot, for example
        /// ".xml".
        /// </summary>
        public List<FileInfo> ExtractFiles(FileInfo zipFile, string match)
        {
            List<FileInfo> entries = new List<FileInfo>();
            try
            {
                bool success = false;

                Zip zip = new Chilkat.Zip();

                // A false result from UnlockComponent or OpenFromMemory becomes a
                // BusinessException, which the outer catch then wraps.
                success = zip.UnlockComponent("CHILKAT_UNLOCK_CODE");
                if (success == true)
                {
                    success = zip.OpenFromMemory(zipFile.Content);
                    if (success == true)
                    {
                        ZipEntry firstMatch = zip.FirstMatchingEntry(match);

                        while (firstMatch != null)
                        {
                            FileInfo info = new FileInfo();
                            info.OriginalFileName = firstMatch.FileName;
                            info.Extension = Path.GetExtension(firstMatch.FileName);
                            info.ContentType = FileInfo.FileType.XML;
                            info.Content = firstMatch.Inflate();
                            entries.Add(info);
                            firstMatch = firstMatch.NextMatchingEntry(match);
                        }

                        // The archive is closed only on the success path, after all matching
                        // entries have been inflated.
                        zip.CloseZip();
                    }
                    else
                        throw new BusinessException("Error al descomprimir archivo: " + zip.LastErrorText);
                }
                else
                    throw new BusinessException("Error en licencia de componente de descompresión.");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al extraer el contenido del archivo comprimido.", ex);
            }
            return entries;
        }

        /// <summary>
        /// Runs each pattern in turn against the same open archive, so an entry matching two
        /// patterns is added once for each. Errors here are thrown without an outer wrapping
        /// BusinessException.
        /// </summary>
        public List<FileInfo> ExtractFiles(FileInfo zipFile, string[] match)
        {
            List<FileInfo> entries = new List<FileInfo>();
            
            bool success = false;

            Zip zip = new Chilkat.Zip();

            success = zip.UnlockComponent("CHILKAT_UNLOCK_CODE");
            if (success == true)
            {
                success = zip.OpenFromMemory(zipFile.Content);
                if (success == true)
                {
                    foreach (string m in match)
                    {
                        ZipEntry firstMatch = zip.FirstMatchingEntry(m);
                        while (firstMatch != null)
                        {
                            FileInfo info = new FileInfo();
                            info.OriginalFileName = firstMatch.FileName;
                            info.Extension = Path.GetExtension(firstMatch.FileName);
                            info.ContentType = FileInfo.FileType.XML;
                            info.Content = firstMatch.Inflate();
                            entries.Add(info);
                            firstMatch = firstMatch.NextMatchingEntry(m);
                        }
                    }
                    

                    zip.CloseZip();
                }
                else
                    throw new BusinessException("Error al descomprimir archivo: " + zip.LastErrorText);
            }
            else
                throw new BusinessException("Error en licencia de componente de descompresión.");

            return entries;
        }


        /// <summary>
        /// Extracts entries matching common image extensions and relabels every result as IMAGE,
        /// replacing the XML type set by ExtractFiles.
        /// </summary>
        public List<FileInfo> ExtractImages(FileInfo zipFile)
        {
            string[] match = new string[] { "*.jpg", "*.jpeg", "*.gif", "*.bmp", "*.png" , "*.tif"};

            List<FileInfo> files = ExtractFiles(zipFile, match);
            files.ForEach(f => f.ContentType = FileInfo.FileType.IMAGE);
            return files;
        }

    }
}

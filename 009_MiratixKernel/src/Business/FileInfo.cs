using Miratix.Kernel.Serialization;
using Newtonsoft.Json;
using System;

namespace Miratix.Kernel.Business
{
    /// <summary>
    /// Representa la descripción del archivo, incluyendo su Uri
    /// </summary>
	[JsonConverter(typeof(FileConverter))]
	public class FileInfo
	{
		[JsonProperty]
		public System.Guid ID
		{
			get;
			internal set;
		}

		/// <summary>
		/// Id de la entidad propietaria del archivo
		/// </summary>
		public string Owner
		{
			get;
			set;
		}

		/// <summary>
		/// Tipo de contenido en Formato Mime
		/// </summary>
		public string ContentType
		{
			get;
			set;
		}

		public string OriginalFileName
		{
			get;
			set;
		}

		public class FileType
		{
			/// <summary>
			/// These values also name folders on the file server, because Save lowercases
			/// ContentType into the path.
			/// </summary>
			public const string IMAGE = "images";
			public const string PDF = "pdf";
			public const string EXCEL = "excel";
			public const string XML = "xml";
			public const string BINARY = "binary";
			public const string TEXT = "text";
            public const string GENERIC = "generic";
		}

		public string Extension
		{
			get; 
			set;
		}		

		public byte[] Content
		{
			get;
			set;
		}

		/// <summary>
		/// Raíz del Uri en el servidor de archivos
		/// </summary>
		[JsonProperty]		
		public string FileUri
		{
			get;
			internal set;
		}

		[JsonProperty]
		public string FilePath
		{
			get;
			internal set;
		}

		/// <summary>
		/// An empty ID marks a file as not yet saved. FileService.Save rejects any other ID.
		/// </summary>
		public FileInfo()
		{
			ID = System.Guid.Empty;
			FileUri = string.Empty;
			Extension = string.Empty;
			OriginalFileName = string.Empty;
		}

		public FileInfo(string fileType, string owner) : this()
		{
			ContentType = fileType;
			Owner = owner;
		}

		/// <summary>
		/// True only for content not yet stored: no ID assigned and at least one byte of content.
		/// Null or empty Content counts as not new.
		/// </summary>
		public bool IsNew()
		{
			return ID == System.Guid.Empty && Content != null && Content.Length > 0;
		}
		
	}  
}

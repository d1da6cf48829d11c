/*
 * Trackable entry tying a document type and a stored file, referenced by Guid, to a description
 * and a process string.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.RH
{
	public class DocumentoEmpleadoItem : TrackableItem
	{
		public int ID { get; set; }

		public int IdDocumentoTipo { get; set; }

		public Guid IdArchivo { get; set; }

		public string Descripcion { get; set; }

		public DocumentoTipoInfo DocumentoTipo { get; set; }

		public Miratix.Kernel.Business.FileInfo Archivo { get; set; }

		public string Proceso { get; set; }

		public DocumentoEmpleadoItem()
		{
			// Guid.Empty is also a Guid's default; DocumentoTipo, Archivo and Proceso stay null
			// until set.
			IdArchivo = Guid.Empty;
			Descripcion = string.Empty;
		}
	}
}

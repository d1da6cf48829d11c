/*
 * Data row pairing a reference document and count type with product quantities and display codes.
 * LoadDocumentosConteo returns lists of these, and ToConteoDetail consumes them.
 */
using System;

namespace Miratix.Business.Distribucion
{
	public class ConteoDocumento
	{
		public string IdDocumentoRef { get; set; }
		public DateTime FechaDocumentoRef { get; set; }
		public int IdTipoConteo { get; set; }

		public int ReferenciaNum { get; set; }
		public int IdProducto { get; set; }
		public decimal Cantidad { get; set; }
		public decimal CantidadVta { get; set; }

		public string CodigoTipoConteo { get; set; }
		public string TAG { get; set; }
		public string NombreConteo { get; set; }
		public string CodigoProducto { get; set; }
		public string DescripcionProducto { get; set; }
	}
}

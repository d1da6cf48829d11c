using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Contiene la entidad de la ventana.
	/// </summary>
	[Serializable]
	[JsonObject()]
    public partial class ConteoInfo : DocumentInfo<ConteoDetail>
	{
		#region Properties
		/// <summary>
		/// Identificador de la ruta de reparto.
		/// </summary>
		[JsonProperty("IdRutaReparto")]
		public int IdRutaReparto { get; set; }

		/// <summary>
		/// Totales por detalle
		/// </summary>
		[JsonProperty("Cantidad")]
		public decimal Cantidad
		{
			// Rows whose state is "DELETED" are left out, so removed lines do not count toward the
			// totals.
			get
			{
				return this.Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad);
			}
		}

		/// <summary>
		/// Same rule as Cantidad: only rows that are not deleted are summed.
		/// </summary>
		[JsonProperty("Conteo")]
		public decimal Conteo
		{
			get
			{
				return this.Details.Where(d => d.State != "DELETED").Sum(d => d.Conteo);
			}
		}

		/// <summary>
		/// Summed from the stored detail values. It is not recomputed from Cantidad and Conteo.
		/// </summary>
		[JsonProperty("Faltante")]
		public decimal Faltante
		{
			get
			{
				return this.Details.Where(d => d.State != "DELETED").Sum(d => d.Faltante);
			}
		}

		/// <summary>
		/// Contenedor físico.
		/// </summary>
		[JsonProperty("Contenedor")]
		public decimal Contenedor { get; set; }

		/// <summary>
		/// Contenedor del conteo.
		/// </summary>
		[JsonProperty("ContenedorConteo")]
		public string ContenedorConteo { get; set; }

		/// <summary>
		/// Faltante de contenedor.
		/// </summary>
		[JsonProperty("ContenedorFaltante")]
		public decimal ContenedorFaltante { get; set; }

		/// <summary>
		/// Identificador de la venta.
		/// </summary>
		[JsonProperty("IdVenta")]
		public string IdVenta { get; set; }

		/// <summary>
		/// Fecha del documento de venta.
		/// </summary>
		[JsonProperty("FechaVenta")]
		public DateTime FechaVenta { get; set; }

		/// <summary>
		/// Documentos de referencia del conteo.
		/// </summary>
		[JsonProperty("DocumentosConteo")]
		public List<ConteoDocumento> DocumentosConteo { get; set; }

		/// <summary>
		/// Contiene la referencia de la ruta del documento.
		/// </summary>
		/// <remarks>EN LECTURA</remarks>
		[JsonProperty("RutaReparto")]
		public RutasRepartoInfo RutaReparto { get; internal set; }
		#endregion

		#region Constructors
		/// <summary>
		/// FechaVenta defaults to 1900-01-01, which stands for "no sale" instead of
		/// DateTime.MinValue.
		/// </summary>
		public ConteoInfo()
			: base()
		{
			this.ContenedorConteo = string.Empty;
			this.IdVenta = string.Empty;
			this.FechaVenta = new DateTime(1900, 1, 1);
			this.DocumentosConteo = new List<ConteoDocumento>();
			this.RutaReparto = new RutasRepartoInfo();
		}
		#endregion


	}
}

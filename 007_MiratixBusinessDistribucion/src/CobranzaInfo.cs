using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Contiene la entidad para el objetos de la ventana.
	/// </summary>
	[Serializable]
	[JsonObject()]
    public class CobranzaInfo : DocumentInfo<CobranzaDetail>
	{
        /// <summary>
        /// ID Caja (Sólo WS)
        /// </summary>
        [JsonProperty("IdCaja")]
        public int IdCaja { get; set; }

		/// <summary>
		/// Corte de caja.
		/// </summary>
		[JsonProperty("IdCorte")]
		public string IdCorte { get; set; }

		/// <summary>
		/// Folio del corte de caja.
		/// </summary>
		[JsonProperty("FolioCorte")]
		public int FolioCorte { get; set; }

        /// <summary>
        /// Identificador de la ruta de reparto.
        /// </summary>
        [JsonProperty("IdRutaReparto")]
        public int IdRutaReparto { get; set; }

		/// <summary>
		/// Identificador del empleado que realizó la captura.
		/// </summary>
		[JsonProperty("IdEmpleado")]
		public int IdEmpleado { get; set; }

		/// <summary>
		/// Observaciones, comentarios, etc. Sólo WS
		/// </summary>
		[JsonProperty("Observaciones")]
		public string Observaciones { get; set; }

		/// <summary>
		/// Importe total de la cobranza.
		/// </summary>
		[JsonProperty("Importe")]
		public decimal Importe
		{
			// Computed on every read and never stored. It equals the sum of each detail's Importe,
			// which is itself the sum of that detail's documents.
			get
			{
				decimal total = 0;

				foreach(CobranzaDetail detail in base.Details)
					total += detail.Importe;

				return total;
			}
		}

        /// <summary>
        /// Monto pagado por el cliente.
        /// </summary>
        [JsonProperty("Monto")]
        public decimal Monto { get; set; }

		/// <summary>
		/// Total Faltante/Sobrante
		/// </summary>
		[JsonProperty("Total")]
		public decimal Total
		{
			get
			{
				// Importe minus Monto. A positive value is a shortfall and a negative one a
				// surplus. For example, 500 owed against 480 paid gives 20.
				return this.Importe - this.Monto;
			}
		}

		/// <summary>
		/// Documentos de referencia.
		/// </summary>
		[JsonProperty("Documentos")]
		public List<CobranzaDocumentoItem> Documentos { get; set; }

		/// <summary>
		/// Inicializa los componentes.
		/// </summary>
		public CobranzaInfo()
		{
			// IdCorte defaults to the text of Guid.Empty, not an empty string, so it always holds
			// a GUID-shaped value.
			Guid tmp = Guid.Empty;
            IdCorte = tmp.ToString();
			Observaciones = string.Empty;
			Documentos = new List<CobranzaDocumentoItem>();
		}

	}
}

using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Contiene la información de los detalles de documento.
	/// </summary>
	[Serializable]
	[JsonObject()]
	public class CobranzaDocumentoItem : TrackableItem
	{
		#region CobranzaDocumentoItem Properties
		/// <summary>
		/// Identificador del documento.
		/// </summary>
		[JsonProperty("ID")]
		public int ID { get; set; }

		/// <summary>
		/// Identificador del documento de venta.
		/// </summary>
		[JsonProperty("IdDocumento")]
		public string IdDocumento { get; set; }

		/// <summary>
		/// Fecha del documento.
		/// </summary>
		[JsonProperty("FechaDocumento")]
		public DateTime FechaDocumento { get; set; }

		/// <summary>
		/// Identificador de la forma de cobro.
		/// </summary>
		[JsonProperty("IdFormaVenta")]
		public int IdFormaVenta { get; set; }

		/// <summary>
		/// Identificador del tipo de pago.
		/// </summary>
		[JsonProperty("IdTipoPago")]
		public int IdTipoPago { get; set; }

		/// <summary>
		/// Monto cobrado.
		/// </summary>
		[JsonProperty("Importe")]
		public decimal Importe { get; set; }

		/// <summary>
		/// Origen del documento.
		/// </summary>
		[JsonProperty("Origen")]
		public string Origen { get; set; }

		/// <summary>
		/// Sólo en lectura del formato de venta.
		/// </summary>
		public FormaVentaInfo FormaVenta { get; set; }

		/// <summary>
		/// Sólo en lectura del tipo de pago.
		/// </summary>
		public TipoPagoInfo TipoPago { get; set; }
		#endregion

		#region CobranzaDocumentoItem Constructors
		/// <summary>
		/// Origen starts empty. FormaVenta and TipoPago start null and have no JsonProperty
		/// attribute.
		/// </summary>
		public CobranzaDocumentoItem()
		{
			Origen = string.Empty;
		}
		#endregion
	}
}

/*
 * Declares the serializable data holders for an Anticipo document. AnticipoInfo carries its header
 * values on top of DocumentInfo<AnticipoDetail>, and that detail type adds nothing to
 * DocumentDetail. AnticipoItem is a flat record of four strings. The AnticipoInfo constructor
 * starts strings as empty, dates as 1 January 1900 and both ComprobanteFiscalInfo members as new
 * instances, so none of these are null.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
	public class AnticipoDetail : DocumentDetail
	{

	}

	/// <summary>
	/// OptOut makes Newtonsoft.Json serialize every public member unless it is marked to be
	/// ignored, so all properties below go into the JSON.
	/// </summary>
	[JsonObject(MemberSerialization.OptOut)]
	public class AnticipoInfo : DocumentInfo<AnticipoDetail>
	{
		public string Concepto { get; set; }
		public decimal Importe { get; set; }
		public int IdImpuesto { get; set; }
		public decimal BaseImpuesto { get; set; }
		public string TipoFactor { get; set; }
		public decimal TasaOCuota { get; set; }
		public decimal ImporteImpuesto { get; set; }
		public int IdDeudor { get; set; }
		public int IdGrupoDeudor { get; set; }
		public int IdFormaPago { get; set; }
		public int IdBanco { get; set; }
		public string Cuenta { get; set; }
		public string IdComprobanteIngreso { get; set; }
		public DateTime FechaComprobanteIngreso { get; set; }
		public string IdComprobanteEgreso { get; set; }
		public DateTime FechaComprobanteEgreso { get; set; }
		public int IdCaja { get; set; }
		public Guid IdCorte { get; set; }
		public string Referencia { get; set; }
		public DateTime FechaReferencia { get; set; }

		public ComprobanteFiscalInfo ComprobanteIngreso { get; set; }
		public ComprobanteFiscalInfo ComprobanteEgreso { get; set; }

		/// <summary>
		/// Numeric members such as Importe, the tax figures and the Id integers are left at 0, and
		/// IdCorte is left at Guid.Empty.
		/// </summary>
		public AnticipoInfo()
		{
			Concepto = string.Empty;
			IdComprobanteIngreso = string.Empty;
			IdComprobanteEgreso = string.Empty;
			IdCorte = Guid.Empty;
			Referencia = string.Empty;
			FechaComprobanteIngreso = new DateTime(1900, 1, 1);
			FechaComprobanteEgreso = new DateTime(1900, 1, 1);
			FechaReferencia = new DateTime(1900, 1, 1);
			ComprobanteIngreso = new ComprobanteFiscalInfo();
			ComprobanteEgreso = new ComprobanteFiscalInfo();
			TipoFactor = string.Empty;
		}
	}

	/// <summary>
	/// No member here ties this record to AnticipoInfo. Newtonsoft.Json uses the lower-case names
	/// status and workflowTag as they stand for the JSON keys.
	/// </summary>
	public class AnticipoItem
	{
		public string Id { get; set; }
		public string Nombre { get; set; }
		public string status { get; set; }
		public string workflowTag { get; set; }
	}



}

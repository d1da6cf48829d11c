/*
 * Declares the ComprobantePago document. ComprobantePagoInfo refers to a fiscal comprobante by id
 * and date and embeds a ComprobanteFiscalInfo as ComprobanteBase. Each detail records an Importe
 * against a CuentaPorCobrar with its SaldoIni and SaldoFin.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
	public class ComprobantePagoDetail : DocumentDetail
	{
		public string IdCuentaPorCobrarTit { get; set; }
		public DateTime FechaCuentaPorCobrar { get; set; }
		public decimal Importe { get; set; }
		public decimal SaldoIni { get; set; }
		public decimal SaldoFin { get; set; }

		public ComprobantePagoDetail()
		{
			IdCuentaPorCobrarTit = string.Empty;
		}
	}

	[JsonObject(MemberSerialization.OptOut)]
	public class ComprobantePagoInfo : DocumentInfo<ComprobantePagoDetail>
	{
		public string IdComprobanteFiscal { get; set; }
		public DateTime FechaComprobanteFiscal { get; set; }
		[JsonProperty]
		public ComprobanteFiscalInfo ComprobanteBase { get; set; }

		/// <summary>
		/// FechaComprobanteFiscal is not set here and keeps DateTime.MinValue, unlike the 1900
		/// dates used in the other documents.
		/// </summary>
		public ComprobantePagoInfo()
		{
			IdComprobanteFiscal = string.Empty;
			ComprobanteBase = new ComprobanteFiscalInfo();
		}
	}
}

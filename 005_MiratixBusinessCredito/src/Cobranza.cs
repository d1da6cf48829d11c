/*
 * Models a Cobranza document. Each CobranzaDetail row carries an Importe against a
 * CuentaPorCobrar, plus figures such as balances, invoice identifiers and totals that only code in
 * the same assembly can set. CobranzaInfo stores no totals of its own. Its Total, Subtotal,
 * Descuentos and tax measures are recomputed from Details on every read, skipping rows whose State
 * is "DELETED". Its Impuestos getter merges the details' tax lines into one summary per tax and
 * TipoAplicacion, and the two header tax measures sum that summary by "T" or "R".
 */
using System;
using Miratix.Kernel.Business;
using System.Collections.Generic;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Newtonsoft.Json;
using System.Linq;

namespace Miratix.Business.Credito
{
	public class CobranzaDetail : DocumentDetail
	{
		public int IdCuentaPorCobrarDet { get; set; }
		public string IdCuentaPorCobrarTit { get; set; }
		public DateTime FechaCuentaPorCobrar { get; set; }
		public decimal Importe { get; set; }
		public string CondicionesPago { get; set; }

		/// <summary>
		/// [JsonProperty] lets Newtonsoft.Json set these properties during deserialization despite
		/// their internal setters. Without it they would still be written to JSON but skipped when
		/// read back.
		/// </summary>
		[JsonProperty]
		public string CondicionesPagoText { get; internal set; }

		[JsonProperty]
		public int IdContribuyente { get; internal set; }

		[JsonProperty]
		public int IdDeudor { get; internal set; }

		[JsonProperty]
		public string Deudor { get; internal set; }

		[JsonProperty]
		public string ReferenciaAlf { get; internal set; }

		[JsonProperty]
		public long ReferenciaNum { get; internal set; }

		[JsonProperty]
		public DateTime Vencimiento { get; internal set; }

		[JsonProperty]
		public string IdDocumentoRef { get; internal set; }

		[JsonProperty]
		public string UUID { get; internal set; }

		[JsonProperty]
		public string Serie { get; internal set; }

		[JsonProperty]
		public long FolioFactura { get; internal set; }

		[JsonProperty]
		public decimal Total { get; internal set; }

		[JsonProperty]
		public decimal Saldo { get; internal set; }

		[JsonProperty]
		public decimal SaldoFin { get; internal set; }

		[JsonProperty]
		public string ClaveMoneda { get; internal set; }

		[JsonProperty]
		public bool CancelacionPendiente { get; internal set; }

		[JsonProperty, Measure("Sub total")]
		public decimal Subtotal { get; internal set; }

		[JsonProperty, Measure("Descuentos")]
		public decimal Descuentos { get; internal set; }

		[JsonProperty]
		public decimal Proporcion { get; internal set; }

		/// <summary>
		/// The constructor creates this list because both sums below call Where on it, which throws
		/// if the list is null.
		/// </summary>
		public List<ImpuestoDetailInfo> Impuestos { get; set; }

		/// <summary>
		/// Only lines whose TipoAplicacion is exactly "T" count. A line with any other value,
		/// including lower case, counts toward neither this sum nor ImpuestosRetenidos.
		/// </summary>
		[Measure("Impuestos trasladados")]
		public decimal ImpuestosTrasladados { get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); } }

		[Measure("Impuestos retenidos")]
		public decimal ImpuestosRetenidos { get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); } }

		public CuentaPorCobrarInfo CuentaPorCobrar { get; set; }

		/// <summary>
		/// CuentaPorCobrar and Impuestos start as new instances, so code reading a fresh row does
		/// not need null checks on them.
		/// </summary>
		public CobranzaDetail()
		{
			CuentaPorCobrar = new CuentaPorCobrarInfo();
			Impuestos = new List<ImpuestoDetailInfo>();
		}

	}

	[JsonObject(MemberSerialization.OptOut)]
	public class CobranzaInfo : DocumentInfo<CobranzaDetail>
	{
		internal Guid _IdCorte;

		internal int _FolioCorte;

		public int IdCobroTipo { get; set; }

		public int IdCaja { get; set; }

		public string CondicionesPago { get; set; }

		[JsonProperty, Entity("ComprobantePago", typeof(ComprobantePagoService), typeof(ComprobantePagoInfo))]
		public string IdComprobantePago { get; internal set; }

		[JsonProperty]
		public DateTime FechaComprobantePago { get; internal set; }

		public string IdCuentaPorCobrarTit { get; set; }

		public DateTime FechaCuentaPorCobrar { get; set; }

		[JsonProperty]
		public Guid IdCorte { get; internal set; }

		[JsonProperty]
		public int FolioCorte { get; internal set; }

		public long ReferenciaNum { get; set; }

		public string ReferenciaAlf { get; set; }

		public string Observaciones { get; set; }

		public string IdDeposito { get; set; }

		public DateTime FechaDeposito { get; set; }

		/// <summary>
		/// Total is recomputed from Details on every read, and a row with State "DELETED" drops
		/// out. For example, rows of 100, 50 and a deleted 30 give a Total of 150.
		/// </summary>
		[Measure("Total")]
		public decimal Total { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Importe); } }

		[Measure("Sub total")]
		public decimal Subtotal { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Subtotal); } }

		/// <summary>
		/// Both tax measures read the Impuestos getter below, so each read regroups the tax lines
		/// of every detail.
		/// </summary>
		[Measure("Impuestos trasladados")]
		public decimal ImpuestosTrasladados { get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); } }

		[Measure("Impuestos retenidos")]
		public decimal ImpuestosRetenidos { get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); } }

		[Measure("Descuentos")]
		public decimal Descuentos { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Descuentos); } }

		public List<ImpuestoResumenInfo> Impuestos
		{
			get
			{
				// Each call builds a new list, so adding to or editing the result does not change
				// the document.
				List<ImpuestoResumenInfo> imps = new List<ImpuestoResumenInfo>();
				// This takes taxes from all details not marked DELETED, and groups them by tax
				// Identity and TipoAplicacion. For example, one detail with tax 2 "T" 16 and
				// another with tax 2 "T" 8 give one entry of 24.
				var grupo = Details.Where(d => d.State != "DELETED").SelectMany(d => d.Impuestos, (d, i) => new { d, i }).Select(a => new { a, k = new { a.i.Impuesto, a.i.TipoAplicacion, a.i.Importe } }).GroupBy(j => new { IdImpuesto = j.k.Impuesto.Identity, j.k.TipoAplicacion }, j => j.k).Select(g => new { g.Key.IdImpuesto, g.Key.TipoAplicacion, Importe = g.Sum(x => x.Importe), Details = g.ToList() });
				foreach (var impuesto in grupo)
				{
					var resumen = new ImpuestoResumenInfo();
					resumen.IdImpuesto = impuesto.IdImpuesto;
					// The Impuesto object is taken from the first line in the group. Any other
					// differences between Impuesto objects that share an Identity do not reach the
					// summary.
					resumen.Impuesto = impuesto.Details.First().Impuesto;
					resumen.TipoAplicacion = impuesto.TipoAplicacion;
					resumen.Importe = impuesto.Importe;
					imps.Add(resumen);
				}
				return imps;
			}
		}
		public List<FormaPagoDetail> FormasPagosDetails { get; set; }

		/// <summary>
		/// FechaAfectacion, which is inherited, is reset to the default DateTimeOffset (year 1 at
		/// offset zero), while FechaDeposito and FechaCuentaPorCobrar start at 1 January 1900.
		/// </summary>
		public CobranzaInfo()
		{
			IdCuentaPorCobrarTit = string.Empty;
			CondicionesPago = string.Empty;
			ReferenciaAlf = string.Empty;
			Observaciones = string.Empty;
			IdDeposito = string.Empty;
			FechaAfectacion = new DateTimeOffset();
			FechaDeposito = new DateTime(1900, 1, 1);
			FechaCuentaPorCobrar = new DateTime(1900, 1, 1);
			FormasPagosDetails = new List<FormaPagoDetail>();
		}
	}
}

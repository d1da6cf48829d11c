/*
 * Models a purchase receipt made without an order as a header of currency and department fields
 * over detail rows, each holding article and service lines, and works out its money totals from
 * the lines upward. Each detail row skips lines whose State is DELETED and multiplies per-unit
 * cost, discount and tax amounts by Cantidad. It also merges taxes by identity and application
 * type. The header then adds up those row figures over rows that are not DELETED. The computed
 * totals are rebuilt from the current lists on every read, so nothing needs refreshing after lines
 * are edited.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System.Linq;
using System.Collections.Generic;
using System;
using Miratix.Business.Contabilidad;


namespace Miratix.Business.Compras
{

	public class RecepcionSinOCDetail : DocumentDetail
	{


		public string IdComprobante { get; set; }

		[JsonProperty()]
		public ComprobanteFiscalItem Comprobante { get; set; }

		public string IdOrdenTit { get; set; }

		public DateTime FechaOrden { get; set; }

		public string IdRecepcion { get; set; }

		public DateTime FechaRecepcion { get; set; }

		public List<RecepcionSinOCDetailArticulo> Articulos { get; set; }

		public List<RecepcionSinOCDetailServicio> Servicios { get; set; }

		/// <summary>
		/// Cost is per unit, so an article with Cantidad 3 and CostoUnitario 10 adds 30; articles
		/// and services are summed separately and then added.
		/// </summary>
		[Measure("Subtotal")]
		public decimal Subtotal { get { return this.Articulos.Where(d => d.State != "DELETED").Sum(d => (d.Cantidad * d.CostoUnitario)) + this.Servicios.Where(d => d.State != "DELETED").Sum(d => (d.Cantidad * d.CostoUnitario)); } }

		/// <summary>
		/// Descuentos.Total is taken as a per-unit amount: the same 3 units with a unit discount of
		/// 1 give 3.
		/// </summary>
		[Measure("Descuentos")]
		public decimal Descuentos { get { return this.Articulos.Where(d => d.State != "DELETED").Sum(d => (d.Cantidad * d.Descuentos.Total)) + this.Servicios.Where(d => d.State != "DELETED").Sum(d => (d.Cantidad * d.Descuentos.Total)); } }

		/// <summary>
		/// Only tax lines with TipoAplicacion "T" count here; "R" lines go to ImpuestosRetenidos,
		/// and any other code is left out of both.
		/// </summary>
		[Measure("Impuestos trasladados")]
		public decimal ImpuestosTrasladados { get { return this.ImpuestosArticulos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe) + this.ImpuestosServicios.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); } }

		[Measure("Impuestos retenidos")]
		public decimal ImpuestosRetenidos { get { return this.ImpuestosArticulos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe) + this.ImpuestosServicios.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); } }

		/// <summary>
		/// Transferred taxes are added and withheld ones subtracted: 30 - 3 + 4.32 - 0 gives 31.32.
		/// </summary>
		[Measure("Total")]
		public decimal Total { get { return (Subtotal - Descuentos + ImpuestosTrasladados - ImpuestosRetenidos); } }

		/// <summary>
		/// Rebuilt on every read. Tax lines from all items not marked DELETED are merged into one
		/// entry per tax identity and application type, so one tax can appear once as transferred
		/// and once as withheld.
		/// </summary>
		public List<ImpuestoResumenInfo> ImpuestosArticulos
		{
			get
			{
				List<ImpuestoResumenInfo> impuestos = new List<ImpuestoResumenInfo>();
				// Each tax line is paired with its parent item so the item's Cantidad can scale
				// the tax: a unit Importe of 1.6 on 3 units adds 4.8 to its group.
				var grpimpuestos =
					from c in this.Articulos.Where(d => d.State != "DELETED").SelectMany(d => d.Impuestos, (d, i) => new { d, i })
					let g = new { c.i.Impuesto, c.i.TipoAplicacion, c.d.Cantidad, c.i.Importe }
					group g by new { IdImpuesto = g.Impuesto.Identity, g.TipoAplicacion } into v
					select new { v.Key.IdImpuesto, v.Key.TipoAplicacion, Importe = v.Sum(x => x.Importe * x.Cantidad), Details = v.ToList() };
				foreach (var grpimpuesto in grpimpuestos)
				{
					var impuesto = new ImpuestoResumenInfo();
					impuesto.IdImpuesto = grpimpuesto.IdImpuesto;
					// A group always has at least one entry, so First cannot fail; the tax object
					// of the first line stands for every line sharing that Identity.
					impuesto.Impuesto = grpimpuesto.Details.First().Impuesto;
					impuesto.TipoAplicacion = grpimpuesto.TipoAplicacion;
					impuesto.Importe = grpimpuesto.Importe;
					impuestos.Add(impuesto);
				}
				return impuestos;
			}
		}

		public List<ImpuestoResumenInfo> ImpuestosServicios
		{
			get
			{
				List<ImpuestoResumenInfo> impuestos = new List<ImpuestoResumenInfo>();
				// Works the same way as ImpuestosArticulos, over service lines.
				var grpimpuestos = from c in Servicios.Where(d => d.State != "DELETED").SelectMany(d => d.Impuestos, (d, i) => new { d, i }) 
														 let g = new { c.i.Impuesto, c.i.TipoAplicacion, c.d.Cantidad, c.i.Importe }
														 group g by new { IdImpuesto = g.Impuesto.Identity, g.TipoAplicacion } into v
														 select new { v.Key.IdImpuesto, v.Key.TipoAplicacion, Importe = v.Sum(x => x.Importe * x.Cantidad), Details = v.ToList() };
				foreach (var grpimpuesto in grpimpuestos)
				{
					var impuesto = new ImpuestoResumenInfo();
					impuesto.IdImpuesto = grpimpuesto.IdImpuesto;
					impuesto.Impuesto = grpimpuesto.Details.First().Impuesto;
					impuesto.TipoAplicacion = grpimpuesto.TipoAplicacion;
					impuesto.Importe = grpimpuesto.Importe;
					impuestos.Add(impuesto);
				}
				return impuestos;
			}
		}

		/// <summary>
		/// The lists and Comprobante are created up front so the computed totals can be read on a
		/// fresh instance without null checks.
		/// </summary>
		public RecepcionSinOCDetail()
            : base()
		{
			this.IdOrdenTit = string.Empty;
			this.IdRecepcion = string.Empty;
			this.Articulos = new List<RecepcionSinOCDetailArticulo>();
			this.Servicios = new List<RecepcionSinOCDetailServicio>();
			this.Comprobante = new ComprobanteFiscalItem();
		}
	}

	public class RecepcionSinOCDetailArticulo : OrdenDetailArticulo
	{

		public int IdOrdenDetRef { get; set; }

		public decimal Flete { get; set; }

		public int IdLote { get; set; }

		public string NumeroSerie { get; set; }
		
		public DateTime FechaCaducidad { get; set; }

		public int Unidades { get; set; }

		public int IdUbicacion { get; set; }

	}

	public class RecepcionSinOCDetailServicio : OrdenDetailServicio
	{

		public int IdOrdenDetRef { get; set; }

	}

    [JsonObject(MemberSerialization.OptOut)]
	public class RecepcionSinOCInfo : DocumentInfo<RecepcionSinOCDetail>
	{

		public int IdCentralCompras { get; set; }

		public int IdCentroRecepcion { get; set; }

		public int IdBeneficiario { get; set; }

		public int IdDepartamento { get; set; }

		public int IdOperacionTipo { get; set; }

		public int IdDivisa { get; set; }

		public decimal TipoCambio { get; set; }

		[Measure("Sub total")]
		public decimal Subtotal { get { return this.Details.Where(d => d.State != "DELETED").Sum(d => d.Subtotal); } }

		[Measure("Impuestos trasladados")]
		public decimal ImpuestosTrasladados { get { return this.Details.Where(d => d.State != "DELETED").Sum(d => d.ImpuestosTrasladados); } }

		[Measure("Impuestos retenidos")]
		public decimal ImpuestosRetenidos { get { return this.Details.Where(d => d.State != "DELETED").Sum(d => d.ImpuestosRetenidos); } }

		[Measure("Descuentos")]
		public decimal Descuentos { get { return this.Details.Where(d => d.State != "DELETED").ToList().Sum(d => d.Descuentos); } }

		/// <summary>
		/// Unlike the other measures, this value is stored as set and is not derived from the
		/// detail rows or used in Total.
		/// </summary>
		[Measure("Flete")]
		public decimal Flete { get; set; }

		[Measure("Total")]
		public decimal Total { get { return (Subtotal - Descuentos + ImpuestosTrasladados - ImpuestosRetenidos); } }

	}
}

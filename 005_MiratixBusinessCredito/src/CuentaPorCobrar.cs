/*
 * Declares the line and relation types of a CuentaPorCobrar. Each CuentaPorCobrarDetail holds a
 * concept, quantity, unit price, unit of measure, discounts and tax lines.
 * CuentaPorCobrarComprobanteRel records a related comprobante by id, date, TipoRelacion and UUID.
 * Neither type computes anything, and their constructors only fill in starting values.
 */
using System;
using Miratix.Kernel.Business;
using System.Collections.Generic;
using Miratix.Business.Contabilidad;
using Miratix.Business.Inventario;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
	public class CuentaPorCobrarDetail : DocumentDetail
	{
		public DateTime Fecha { get; set; }
		public int IdConcepto { get; set; }
		public string CodigoConcepto { get; set; }
		public string DescripcionConcepto { get; set; }
		public string ClaveProductoServicio { get; set; }
		public int IdClasificacion { get; set; }
		public int IdCuenta { get; set; }
		public int IdReferenciaOrigen { get; set; }
		public decimal Cantidad { get; set; }
		public int IdUnidadMedida { get; set; }
		/// <summary>
		/// Outside this assembly, only JSON or the constructor's empty instance can fill
		/// UnidadMedida. IdUnidadMedida is set separately, and nothing here keeps the two in step.
		/// </summary>
		[JsonProperty]
		public UnidadMedidaInfo UnidadMedida { get; internal set; }
		public decimal PrecioUnitario { get; set; }
		public int IdFlujo { get; set; }
		public DescuentosInfo Descuentos { get; set; }
		public string CodigoAgrupacion { get; set; }
		public string Agrupacion { get; set; }
		public string GTIN { get; set; }

		public List<ImpuestoDetailInfo> Impuestos { get; set; }

		public CuentaPorCobrarDetail()
		{
			CodigoConcepto = string.Empty;
			DescripcionConcepto = string.Empty;
			ClaveProductoServicio = string.Empty;
			GTIN = string.Empty;
			Impuestos = new List<ImpuestoDetailInfo>();
			Descuentos = new DescuentosInfo();
			UnidadMedida = new UnidadMedidaInfo();
		}
	}

	public class CuentaPorCobrarComprobanteRel
	{
		public string IdComprobante { get; set; }

		public DateTime FechaComprobante { get; set; }

		public string TipoRelacion { get; set; }
		/// <summary>
		/// The empty constructor leaves UUID at Guid.Empty and FechaComprobante at
		/// DateTime.MinValue, and leaves both strings null.
		/// </summary>
		[JsonProperty]
		public Guid UUID { get; internal set; }

		public CuentaPorCobrarComprobanteRel()
		{

		}
	}
}

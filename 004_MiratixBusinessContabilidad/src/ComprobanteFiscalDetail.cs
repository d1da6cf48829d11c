/*
 * Holds one concept line of a fiscal receipt: codes, unit, quantity, unit value, discount, its
 * taxes, customs entries and property account. Importe and the two bound methods take their
 * decimal places from Divisa, or 2 when no Divisa was given, so the constructor that sets Divisa
 * decides their precision. The bound methods move Cantidad and ValorUnitario by half a unit of
 * each factor's last stored decimal, then multiply, giving a lower and an upper amount around
 * Importe.
 */
using System;
using System.Linq;
using Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad
{
	public class ComprobanteFiscalDetail : DocumentDetail
	{
        protected internal DivisaInfo Divisa { get; set; }
		public string Codigo { get; set; }
		public string Descripcion { get; set; }
		//ComercioExterior
		public string GTIN { get; set; }
		public string ClaveSAT { get; set; }
		public string ClaveUnidadMedida { get; set; }
		public string UnidadMedida { get; set; }
		public decimal Cantidad { get; set; }
		public decimal ValorUnitario { get; set; }
		public decimal FactorUnidad { get; set; }
		public decimal ImpuestosTrasladados {
			// Sums the amounts of the transferred taxes, as ImpuestosRetenidos does for withheld
			// ones; Impuestos is created empty in the constructor, so a line with no taxes gives
			// zero.
			get { return this.Impuestos.Traslados.Sum(x=>x.Importe); }
		}
		public decimal ImpuestosRetenidos {
			get { return this.Impuestos.Retenciones.Sum(x => x.Importe); }
		}
		//Optional
		public decimal Descuento { get; set; }
		//Optional
		public string Referencia { get; set; }

		//calculado
		public decimal Importe {
			get {
				int decimales = Divisa != null ? Divisa.Decimales : 2;
				decimal importe = ValorUnitario * Cantidad;
				// Example with 2 decimals: 2.5 × 1.01 = 2.525 rounds away from zero to 2.53, where
				// banker's rounding would give 2.52.
				return decimal.Round(importe, decimales, MidpointRounding.AwayFromZero);
            }
		}

		//calculado
		public ImpuestosConceptoInfo Impuestos { get; internal set; }

		public List<InformacionAduaneraInfo> InformacionAduanera { get; set; }
		public CuentaPredialInfo CuentaPredial { get; set; }

		private int GetNumberOfDecimals(decimal value)
		{
			// Reads the scale byte (bits 16–23) of the decimal's flag word, i.e. its stored count
			// of fractional digits on a little-endian machine; trailing zeros count, so 1.50m
			// gives 2 and 1.5m gives 1.
			return BitConverter.GetBytes(decimal.GetBits(value)[3])[2];
		}

		private decimal Truncate(decimal value, int decimals)
		{
			// Drops digits beyond decimals toward zero: 12.349 with 2 decimals becomes 1234.9,
			// then 1234, then 12.34.
			decimal fixedFactor = Convert.ToDecimal(System.Math.Pow(10, decimals));
			var truncatedDecimal = System.Math.Truncate(value * fixedFactor) / fixedFactor;
			return truncatedDecimal;
		}

        public decimal GetLimiteInferiorImporte()
		{
			int decimales = Divisa != null ? Divisa.Decimales : 2;
			int cantidadDecimales = GetNumberOfDecimals(Cantidad);
			int valorUnitarioDecimales = GetNumberOfDecimals(ValorUnitario);
			// Each factor is lowered by half a unit of its own last stored digit. Example:
			// Cantidad 2.5 becomes 2.45, ValorUnitario 10.00 becomes 9.995, product 24.48775,
			// truncated to 24.48 with 2 decimals.
			decimal cantidadAjustada = Cantidad - Convert.ToDecimal(System.Math.Pow(10, cantidadDecimales * -1) / 2);
			decimal valorUnitarioAjustado = ValorUnitario - Convert.ToDecimal(System.Math.Pow(10, valorUnitarioDecimales * -1) / 2);
			decimal importeAjustado = cantidadAjustada * valorUnitarioAjustado;
			return Truncate(importeAjustado, decimales);
		}

		public decimal GetLimiteSuperiorImporte()
		{
			int decimales = Divisa != null ? Divisa.Decimales : 2;
			int cantidadDecimales = GetNumberOfDecimals(Cantidad);
			int valorUnitarioDecimales = GetNumberOfDecimals(ValorUnitario);
			// Raises each factor by just under half a unit, the 1e-12 keeping it below the exact
			// half; unlike the lower bound the product is rounded, not truncated. With 2.5 and
			// 10.00 the product is just under 25.51275, which rounds to 25.51.
			decimal cantidadAjustada = Cantidad + Convert.ToDecimal(System.Math.Pow(10, cantidadDecimales * -1) / 2 - System.Math.Pow(10, -12)); //1e-12
			decimal valorUnitarioAjustado = ValorUnitario + Convert.ToDecimal(System.Math.Pow(10, valorUnitarioDecimales * -1) / 2 - System.Math.Pow(10, -12)); //1e-12
			decimal importeAjustado = cantidadAjustada * valorUnitarioAjustado;
			return decimal.Round(importeAjustado, decimales, MidpointRounding.AwayFromZero);
		}

        protected internal ComprobanteFiscalDetail()
        {
            this.Descripcion = String.Empty;
            this.Codigo = string.Empty;
            this.GTIN = string.Empty;
            this.ClaveSAT = string.Empty;
            this.UnidadMedida = string.Empty;
            this.Referencia = string.Empty;
            // Starting with empty tax and customs collections lets the tax sums and list access
            // work on a new line.
            this.Impuestos = new ImpuestosConceptoInfo();
            this.InformacionAduanera = new List<InformacionAduaneraInfo>();
			SetAdded();
        }

        public ComprobanteFiscalDetail(DivisaInfo divisa)
            : this()
		{
            // The Divisa set here decides the decimals used by Importe and both bounds.
            this.Divisa = divisa;
		}
	}
}

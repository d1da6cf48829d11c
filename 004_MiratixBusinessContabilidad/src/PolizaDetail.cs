/*
 * Represents one line of an accounting voucher: date, account, amount, side, opening and closing
 * balances, cost and business dimensions, and reference data. Afectador decides the side: "C" puts
 * Importe under Cargo, "A" under Abono, and any other value, including the empty default from the
 * constructor, gives zero for both while AfectadorText still reads "Abono".
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Kernel;
using Newtonsoft.Json;


namespace Miratix.Business.Contabilidad
{
	public class PolizaDetail: DocumentDetail
	{
		public System.DateTime Fecha {get;set;}
		public int IdCuenta {get;set;}
		public String Afectador {get;set;}
		public Decimal Importe  {get;set;}
		internal Decimal _SaldoIni;
        /// <summary>
        /// [JsonProperty] lets Json.NET fill SaldoIni, and likewise SaldoFin and Hora, through the
        /// internal setter when deserializing.
        /// </summary>
        [JsonProperty]
        public Decimal SaldoIni {get;internal set;}
		internal Decimal _SaldoFin;
        [JsonProperty]
        public Decimal SaldoFin {get; internal set; }
		public int IdIndicador {get;set;}
		public int IdCentroCosto {get;set;}
		public int IdCentroBeneficio {get;set;}
		public int IdSegmentoNegocio {get;set;}
        public String CuentaText { get; set; } 
        public String ConceptoText { get; set; } 
        public String SegmentoNegocioText { get; set; }
		public String IdReferencia {get;set;}
		public DateTime FechaReferencia {get;set;}
        public String Referencia { get; set; }
		public String Orden {get;set;}
        public String Notas { get; set; }
        public int Consecutivo { get; set; }
        internal DateTime _Hora; //Owner=Server
        [JsonProperty]
        public System.DateTime Hora { get; internal set; } //Indica la hora en que se puso la póliza
        [JsonProperty]
        public decimal Cargo { get { return   this.Afectador == "C" ? this.Importe : 0; } }
        [JsonProperty]
        public decimal Abono { get { return  this.Afectador == "A" ? this.Importe : 0; } }
        [JsonProperty]
        public string AfectadorText { get { return   this.Afectador == "C" ? "Cargo" : "Abono"; } }

        public PolizaDetail() : base()
        {
            // Empty strings keep these text fields non-null; CuentaText, ConceptoText and
            // SegmentoNegocioText are not set here.
            this.Afectador =  String.Empty;
            this.IdReferencia = String.Empty;
            this.Referencia = String.Empty;
            this.Orden = String.Empty;
            this.Notas = String.Empty;
        }
    }
}

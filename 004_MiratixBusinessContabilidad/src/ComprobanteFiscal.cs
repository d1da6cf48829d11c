/*
 * Defines the data classes of a fiscal receipt under the nested ComprobanteFiscal namespace:
 * related documents, addresses, issuer and receiver, payment complement, tax lines, stamp data and
 * catalog code constants. It also defines the EjercicioInfo document and its empty detail. Tax
 * amounts on each concept's transfers and withholdings are computed on every read from Base,
 * TasaOCuota and the TipoFactor string, rounded to the currency's decimals with two as the
 * default. ImpuestosInfo totals and PagoInfo.Monto are likewise sums recomputed from their lists
 * on every read, so they follow the current contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    namespace ComprobanteFiscal
    { 
        public partial class ComprobantesRelacionadosInfo
        {
            public string TipoRelacion { get; set; }
            /// <summary>
            /// Created empty by the constructor, so related receipts can be added at once.
            /// </summary>
            public List<string> Comprobantes { get; set; }

            public ComprobantesRelacionadosInfo()
            {
                this.Comprobantes = new List<string>();
            }
        }

        public partial class CuentaPredialInfo
        {
            public string Numero { get; set; }

            public CuentaPredialInfo()
            {
                this.Numero = string.Empty;
            }
        }

        #region Complemento de Pago Schema 1.1

        /// <summary>
        /// http://www.sat.gob.mx/sitio_internet/informacion_fiscal/factura_electronica/f_manual_usuario/99_8174_anexo_20_guia_de_llenado_comprobante_de_pago.pdf
        /// </summary>
        public partial class MetodoPago
        {
            public const string PUE = "PUE";
            public const string PPD = "PPD";

        }

        public partial class TipoFactor
        {
            /// <summary>
            /// These exact strings are what the concept tax classes compare TipoFactor against. The
            /// comparison is case-sensitive, so "tasa" or an unset value makes Importe throw.
            /// </summary>
            public const string TASA = "Tasa";
            public const string CUOTA = "Cuota";
            public const string EXENTO = "Exento";
        }


        public partial class DoctoRelacionadoInfo
        {
            public string IdDocumento { get; set; }
            public string Serie { get; set; }
            public string Folio { get; set; }
            public string MonedaDR { get; set; }
            public decimal TipoCambioDR { get; set; }
            public string MetodoPagoDR { get; set; }
            public int NumParcialidad { get; set; }
            public decimal ImpSaldoAnt { get; set; }
            public decimal ImpPagado { get; set; }
            public decimal ImpSaldoInsoluto { get; set; }

            public DivisaInfo Divisa { get; set; }

            public DoctoRelacionadoInfo()
			{
                // Divisa starts as an empty DivisaInfo rather than null.
                this.Divisa = new DivisaInfo();
            }
        }

        public partial class DomicilioInfo
        {
            public string Calle { get; set; }
            public string NumeroExterior { get; set; }
            public string NumeroInterior { get; set; }
            public string Colonia { get; set; }
            public string Localidad { get; set; }
            public string Referencia { get; set; }
            public string Municipio { get; set; }
            public string Estado { get; set; }
            public string Pais { get; set; }
            public string CodigoPostal { get; set; }
            public string CodigoEstado { get; set; }
            public string CodigoPais { get; set; }
            public int IdPoblacion { get; set; }

            /// <summary>
            /// Every string starts empty except CodigoEstado and CodigoPais, which stay null.
            /// </summary>
            public DomicilioInfo()
            {
                this.Calle = string.Empty;
                this.NumeroExterior = string.Empty;
                this.NumeroInterior = string.Empty;
                this.Colonia = string.Empty;
                this.Localidad = string.Empty;
                this.Referencia = string.Empty;
                this.Municipio = string.Empty;
                this.Estado = string.Empty;
                this.Pais = string.Empty;
                this.CodigoPostal = string.Empty;
                this.IdPoblacion = 0;
            }
        }

        public partial class EmisorInfo
        {
            public string RFC { get; set; }
            public string Nombre { get; set; }
            public string RegimenFiscal { get; set; }
            public DomicilioInfo Domicilio { get; set; }
            public string GLN { get; set; }

            /// <summary>
            /// Domicilio and GLN are left null here, unlike ReceptorInfo, whose constructor creates
            /// an empty Domicilio.
            /// </summary>
            public EmisorInfo()
            {
                this.RegimenFiscal = string.Empty;
                this.RFC = string.Empty;
                this.Nombre = string.Empty;
            }
        }

        public partial class ImpuestosConceptoInfo
        {
            /// <summary>
            /// The internal setters keep code outside this assembly from replacing the lists,
            /// though it can still add to or remove from them.
            /// </summary>
            public List<TrasladoConceptoInfo> Traslados { get; internal set; }
            public List<RetencionConceptoInfo> Retenciones { get; internal set; }

            public ImpuestosConceptoInfo()
            {
                this.Traslados = new List<TrasladoConceptoInfo>();
                this.Retenciones = new List<RetencionConceptoInfo>();
            }
        }

        public partial class ImpuestosInfo
        {
            public List<RetencionInfo> Retenciones { get; internal set; }
            public List<TrasladoInfo> Traslados { get; internal set; }

            public ImpuestosInfo()

            {
                this.Retenciones = new List<RetencionInfo>();
                this.Traslados = new List<TrasladoInfo>();
            }

            /// <summary>
            /// Private helper behind TotalTraslados; it sums the Importe of each transfer, giving
            /// zero for an empty list.
            /// </summary>
            private decimal CalcularTotalTraslados()
            {
                decimal totalTraslados = Traslados.Sum(d => d.Importe);

                return totalTraslados;
            }

            private decimal CalcularTotalRetenciones()
            {
                decimal totalRetenciones = Retenciones.Sum(d => d.Importe);

                return totalRetenciones;
            }

            /// <summary>
            /// Computed on each read from the current Traslados list and never cached; with no
            /// entries it is zero.
            /// </summary>
            public decimal TotalTraslados
            {
                get { return CalcularTotalTraslados(); }
            }

            /// <summary>
            /// Same as TotalTraslados, but over Retenciones.
            /// </summary>
            public decimal TotalRetenciones
            {
                get { return CalcularTotalRetenciones(); }
            }
        }

        public partial class InformacionAduaneraInfo
        {
            public string NumeroPedimento { get; set; }

            public InformacionAduaneraInfo()
            {
                this.NumeroPedimento = string.Empty;
            }
        }

        public partial class PagoInfo
        {
            /// <summary>
            /// JsonProperty lets Json.NET set Version through the internal setter during
            /// deserialization; otherwise it stays at the constructor's 1.0.
            /// </summary>
            [Newtonsoft.Json.JsonProperty]
            public decimal Version { get; internal set; }
            public DateTime FechaPago { get; set; }
            public string FormaPagoP { get; set; }
            public string MonedaP { get; set; }
            public decimal TipoCambioP { get; set; }
            /// <summary>
            /// Each ImpPagado is rounded to two decimals with Math.Round's default to-even rule
            /// before summing, whatever the currency: 10.005 and 20.004 give 10.00 and 20.00, so
            /// Monto is 30.00. It has no setter and changes as DocumentosRelacionados changes.
            /// </summary>
            public decimal Monto { get { return this.DocumentosRelacionados.Sum(d => Math.Round(d.ImpPagado, 2) );  } }
          
            public string NumOperacion { get; set; }
            public string RfcEmisorCtaOrd { get; set; }
            public string NomBancoOrdExt { get; set; }
            public string CtaOrdenante { get; set; }
            public string RfcEmisorCtaBen { get; set; }
            public string CtaBeneficiario { get; set; }
            public string TipoCadPago { get; set; }
            public string CertPago { get; set; }
            public string CadPago { get; set; }
            public string SelloPago { get; set; }

            public List<DoctoRelacionadoInfo> DocumentosRelacionados { get; set; }
            public List<ImpuestosInfo> Impuestos { get; set; }

            public PagoInfo()
            {
                // Every new payment starts at version 1.0.
                this.Version = 1.0m;
                this.DocumentosRelacionados = new List<DoctoRelacionadoInfo>();
                this.Impuestos = new List<ImpuestosInfo>();
            }
        }

        public partial class ReceptorInfo
        {
            public string RFC { get; set; }
            public string Nombre { get; set; }
            public string ResidenciaFiscal { get; set; }
            public string NumRegIdTrib { get; set; }
            public string UsoCFDI { get; set; }
            public string CodigoEAN { get; set; }
            public DomicilioInfo Domicilio { get; set; }
            public string GLN { get; set; }
            public ReceptorInfo()
            {
                this.RFC = string.Empty;
                this.Nombre = string.Empty;
                this.NumRegIdTrib = string.Empty;
                this.UsoCFDI = string.Empty;
                this.Domicilio = new DomicilioInfo();
            }
        }

		public partial class RetencionInfo
		{
			public string Impuesto { get; set; }
			public decimal Importe { get; set; }
            public int IdImpuesto { get; set; }

			public RetencionInfo()
			{

			}
		}

        public partial class RetencionConceptoInfo
        {
            /// <summary>
            /// ParentDetail is read only for the Cuota factor. When the protected constructor was
            /// used it is null, and a Cuota withholding throws NullReferenceException on Importe.
            /// </summary>
            private ComprobanteFiscalDetail ParentDetail;
            protected internal DivisaInfo Divisa { get; set; }
            public decimal Base { get; set; }
            public int IdImpuesto { get; set; }
            public string Impuesto { get; set; }
            public string TipoFactor { get; set; }
            public decimal TasaOCuota { get; set; }

            public decimal Importe
            {
                get { return CalcularImporte(); }
            }

            private decimal CalcularImporte()
            {
                // With no Divisa, amounts are rounded to two decimals.
                int decimales = this.Divisa?.Decimales ?? 2;

                // Tasa multiplies Base by the rate: Base 100.00 at 0.106667 is 10.6667, rounded
                // away from zero to 10.67.
                if (this.TipoFactor == Contabilidad.ComprobanteFiscal.TipoFactor.TASA)
                {
                    return Decimal.Round(this.Base * Convert.ToDecimal(this.TasaOCuota), decimales, MidpointRounding.AwayFromZero);
                }
                else if (this.TipoFactor == Contabilidad.ComprobanteFiscal.TipoFactor.CUOTA)
                {
                    // Cuota multiplies the per-unit amount by the parent detail's Cantidad, not by
                    // Base: 0.50 on 12 units gives 6.00.
                    return Decimal.Round(Convert.ToDecimal(this.TasaOCuota) * this.ParentDetail.Cantidad, decimales, MidpointRounding.AwayFromZero);
                }
                else if (this.TipoFactor == Contabilidad.ComprobanteFiscal.TipoFactor.EXENTO)
                {
                    return Decimal.Zero;
                }
                else
                {
                    // Any other TipoFactor, including null or a different spelling, throws instead
                    // of returning a value.
                    throw new BusinessException("Valor del factor no válido.");
                }
            }

            /// <summary>
            /// Leaves Divisa and ParentDetail null, so rounding falls back to two decimals and
            /// Cuota cannot be computed.
            /// </summary>
            protected RetencionConceptoInfo()
            {
            }

            public RetencionConceptoInfo(DivisaInfo divisa, ComprobanteFiscalDetail detail)
            {
                this.Divisa = divisa;
                this.ParentDetail = detail;
            }
        }
        
        public partial class TimbreFiscalInfo
        {
            /// <summary>
            /// Stamp values have internal setters, so only code in this assembly fills them; the
            /// constructor sets Version to zero and the strings empty.
            /// </summary>
            public decimal Version { get; internal set; }
            public DateTime Fecha { get; internal set; }
            public string UUID { get; internal set; }
            public string RfcProvCertif { get; set; }
            public string SelloSAT { get; internal set; }
            public string NumeroCertificadoSAT { get; internal set; }
            public string SelloCFD { get; internal set; }
            public string Leyenda { get; set; }
            public TimbreFiscalInfo()
            {
                this.Version = decimal.Zero;
                this.SelloSAT = string.Empty;
                this.NumeroCertificadoSAT = string.Empty;
                this.UUID = string.Empty;
                // Fecha starts as the local current time at construction until it is set within
                // the assembly.
                this.Fecha = System.DateTime.Now;
                this.SelloCFD = string.Empty;
                this.Leyenda = string.Empty;
                this.RfcProvCertif = string.Empty; //http://www.sat.gob.mx/sitio_internet/informacion_fiscal/factura_electronica/f_manual_usuario/129_8424_guia_de_llenado_del_complemento_de_timbre_fiscal_anexo4.pdf pag. 3
            }
        }

        public partial class TipoComprobanteInfo
        {
            /// <summary>
            /// Single-letter type codes kept as string constants, separate from the ID, Clave,
            /// Nombre and Efecto properties of an instance.
            /// </summary>
            public const string INGRESO = "I";
            public const string EGRESO = "E";
            public const string TRASLADO = "T";
            public const string NOMINA = "N";
            public const string PAGO = "P";
            public int ID { get; set; }
            public string Clave { get; set; }
            public string Nombre { get; set; }
            public string Efecto { get; set; }
        }
        public partial class TipoRelacionInfo
        {
            /// <summary>
            /// Kept as strings so the leading zero of each two-digit code is preserved.
            /// </summary>
            public const string NOTA_CREDITO = "01";
            public const string NOTA_CARGO = "02";
            public const string DEVOLUCION = "03";
            public const string SUSTITUCION = "04";
            public const string TRASLADO_FACTURADO = "05";
            public const string FACTURA_TRASLADO = "06";
            public const string APLICACION_ANTICIPO = "07";
            public string TipoRelacion { get; set; }
            public string Descripcion { get; set; }
        }

        public partial class TrasladoConceptoInfo
        {
            /// <summary>
            /// Stored by the public constructor but not used by this class's Importe calculation.
            /// </summary>
            private ComprobanteFiscalDetail ParentDetail;

            //Divisa de la factura
            protected internal DivisaInfo Divisa { get; set; }
            public decimal Base { get; set; }
            public string Impuesto { get; set; }
            public string TipoFactor { get; set; }
            public decimal TasaOCuota { get; set; }

            public decimal Importe
            {
                get { return CalcularImporte(); }
            }
            public int IdImpuesto { get; set; }

            /// <summary>
            /// Tasa and Cuota both multiply Base by TasaOCuota, rounded away from zero: Base 33.33
            /// at 0.16 is 5.3328, giving 5.33, and an exact midpoint such as 0.125 becomes 0.13.
            /// Exento gives zero, and any other value throws.
            /// </summary>
            private decimal CalcularImporte()
            {
                int decimales = this.Divisa?.Decimales ?? 2;

                if (this.TipoFactor == Contabilidad.ComprobanteFiscal.TipoFactor.TASA)
                {
                    return Decimal.Round(Convert.ToDecimal(this.Base) * this.TasaOCuota, decimales, MidpointRounding.AwayFromZero);
                }
                else if (this.TipoFactor == Contabilidad.ComprobanteFiscal.TipoFactor.CUOTA)
                {
                    return Decimal.Round(this.Base * this.TasaOCuota, decimales, MidpointRounding.AwayFromZero);
                }
                else if (this.TipoFactor == Contabilidad.ComprobanteFiscal.TipoFactor.EXENTO)
                {
                    return Decimal.Zero;
                }
                else
                {
                    throw new BusinessException("Valor del factor no válido.");
                }
            }

            /// <summary>
            /// Leaves Divisa null, so Importe rounds to two decimals.
            /// </summary>
            protected internal TrasladoConceptoInfo()
            {
            }

            public TrasladoConceptoInfo(DivisaInfo divisa, ComprobanteFiscalDetail detail)
            {
                this.Divisa = divisa;
                this.ParentDetail = detail;
            }
        }

        public partial class TrasladoInfo
        {
            public string Impuesto { get; set; }
            public string TipoFactor { get; set; }
            public decimal TasaOCuota { get; set; }
            /// <summary>
            /// Unlike TrasladoConceptoInfo, Importe here is a stored value set by the caller, not
            /// computed.
            /// </summary>
            public decimal Importe { get; set; }
            public int IdImpuesto { get; set; }

            public TrasladoInfo()
            {
            }
        }
        #endregion



    }

    /// <summary>
    /// Documento que representa un Ejercicio
    /// </summary>
    [System.Serializable]
    [Newtonsoft.Json.JsonObject(memberSerialization: Newtonsoft.Json.MemberSerialization.OptOut)]
    public partial class EjercicioInfo : DocumentInfo<EjercicioDetail>
    {
        public string Nombre { get; set; }
        public DateTimeOffset FechaIni { get; set; }
        public DateTimeOffset FechaFin { get; set; }
        public DateTimeOffset FechaApertura { get; set; }
        public DateTimeOffset FechaCierre { get; set; }
        public int IdEjercicioTipo { get; set; }
        /// <summary>
        /// Estatus has an internal setter; JsonProperty still lets Json.NET set it on
        /// deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        public string Estatus { get; internal set; }
        public int IdEmpresa { get; set; }

        /// <summary>
        /// Nombre and Estatus start empty; the DateTimeOffset fields keep their default values.
        /// </summary>
        public EjercicioInfo() : base()
        {
            this.Nombre = string.Empty;
            this.Estatus = string.Empty;
        }
    }

    [System.Serializable]
    public partial class EjercicioDetail : DocumentDetail
    {
        

        public EjercicioDetail() : base()
        {
           
        }
    }
}

/*
 * Holds a company's sales settings: a price type code, a discount policy code, tax inclusion,
 * sales and return concept ids, a cash collection method and a nested base company record from the
 * security layer.
 */
using Miratix.Business.Credito;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EmpresaInfo : CatalogInfo
    {
        //Constantes
        public const string TIPO_PRECIO_LISTA = "L";
        public const string TIPO_PRECIO_ZONA = "Z";

        /// <summary>
        /// Same codes as PoliticaDescuentos.ANTES_IMPUESTOS and DESPUES_IMPUESTOS, just as the
        /// TIPO_PRECIO values match TipoPrecio.
        /// </summary>
        public const string POLITICA_DESCUENTO_ANTES = "A";
        public const string POLITICA_DESCUENTO_DESPUES = "D";
        public EmpresaInfo()
        {
            EfectivoMetodoCobranza = string.Empty;
            EmpresaBase = new Miratix.Kernel.Security.EmpresaInfo();
            this.TipoPrecio = TIPO_PRECIO_LISTA;
            this.PoliticaDescuentos = POLITICA_DESCUENTO_ANTES;

            TipoPrecio = string.Empty;
            PoliticaDescuentos = POLITICA_DESCUENTO_DESPUES;
        }

        //Identificadores
        
        public int IdRemitentePortal { get; set; }
        public bool CreditoSolicitarMetodoPagoFacturar { get; set; }
        public string EfectivoMetodoCobranza { get; set; }
        
        public int IdCuenta { get; set; }
        
        public string TipoPrecio { get; set; }

        public string PoliticaDescuentos { get; set; }

        public bool ImpuestosIncluidos { get; set; }

        public int IdConceptoVentas { get; set; }
        
        public int IdConceptoDevoluciones { get; set; }

        public int IdFormatoVenta { get; set; }

        



        /// <summary>
        /// Fully qualified because inside this namespace the bare name EmpresaInfo means this
        /// class.
        /// </summary>
        public Miratix.Kernel.Security.EmpresaInfo EmpresaBase { get; set; }
    }
}

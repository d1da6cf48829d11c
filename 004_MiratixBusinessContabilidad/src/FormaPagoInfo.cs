/*
 * Catalog record of a Nombre, an IdCuenta, a set of boolean flags and two RegExp texts for the
 * ordering and beneficiary accounts. Nombre and both RegExp strings start empty rather than null;
 * this class only stores the patterns and applies none of them itself.
 */
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class FormaPagoInfo : CatalogInfo
    {

        public FormaPagoInfo() 
        {
            Nombre = string.Empty;

            RegExpCuentaOrdenante = string.Empty;
            RegExpCuentaBeneficiario = string.Empty;
        } 

        public string Nombre { get; set; }
        public bool Bancarizado { get; set; }        
        public bool RequiereNumeroOperacion { get; set; }       
        public bool RfcOrdenante { get; set; }        
        public bool CuentaOrdenante { get; set; }        
        public string RegExpCuentaOrdenante { get; set; }
        public bool RfcBeneficiario { get; set; }        
        public bool CuentaBeneficiario { get; set; }        
        public string RegExpCuentaBeneficiario { get; set; }
        public bool TipoCadenaPago { get; set; }
        public int IdCuenta { get; set; }


    }
}

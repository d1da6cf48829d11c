/*
 * Catalog entry for a bank with a name, a fiscal code and an account id. The constructor sets both
 * strings to empty so a new instance never carries null text, while IdCuenta starts at zero.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class BancoInfo : CatalogInfo
    {
        public BancoInfo()
        {
            Nombre = string.Empty;
            CodigoFiscal = string.Empty;
        }

        public string Nombre { get; set; }
        public string CodigoFiscal { get; set; }
        public int IdCuenta {get; set;}
    }
}

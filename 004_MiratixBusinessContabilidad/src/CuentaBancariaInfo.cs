/*
 * Catalog entry for a bank account. It holds the account's name, account number and CLABE as
 * strings, its bank by IdBanco, a format id, an accounting account id, and folio counters for
 * cheques and transfers. The strings start empty and every integer starts at zero.
 */
using Miratix.Kernel.Business;
using Miratix.Data;
using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CuentaBancariaInfo : CatalogInfo
    {
        public CuentaBancariaInfo()
        {
            this.Nombre = string.Empty;
            this.Cuenta = string.Empty;
            this.CLABE = string.Empty;
        }

        public string Nombre { get; set; }
        public int IdBanco { get; set; }
        public string Cuenta { get; set; }
        public string CLABE { get; set; }
        public int IdFormato { get; set; }
        public int FolioCheque { get; set; }
        public int FolioTransferencia { get; set; }
        public int IdCuenta { get; set; }

    }
}

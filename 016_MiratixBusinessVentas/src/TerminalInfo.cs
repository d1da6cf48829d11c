/*
 * Terminal catalog record with name, PC, cash register id and account, plus the nested register
 * object, which JsonProperty lets Json.NET set through its internal setter.
 */
using Miratix.Business.Credito;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Ventas
{
    [JsonObject(MemberSerialization.OptOut)]
    public class TerminalInfo : CatalogInfo
    {
        public TerminalInfo()
        {
            Nombre = string.Empty;
            PC = string.Empty;
            Caja = new CajaInfo();
        }
        
        public string Nombre { get; set; }
        public string PC { get; set; }
        public int IdCaja { get; set; }
        public int IdCuenta { get; set; }
        [JsonProperty]
        public CajaInfo Caja { get; internal set; }

    }
}

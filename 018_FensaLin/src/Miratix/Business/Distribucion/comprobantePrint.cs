/*
 * Holds nine string properties for printing, the total included. OptOut serializes every public
 * property. The constructor sets each one to an empty string, so fields that are never assigned
 * reach the JSON as "" rather than null.
 */
using Miratix.Business.Distribucion;

using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)] 
    public class comprobantePrint
    {
        public comprobantePrint()
        {
            this.idComprobante = string.Empty;
            this.sucursal = string.Empty;
            this.reparto = string.Empty;
            this.preventa = string.Empty;
            this.uuid = string.Empty;
            this.serie = string.Empty;
            this.folio = string.Empty;
            this.codigo = string.Empty;
            this.total = string.Empty;
        }

        public string idComprobante { get; set; }
        public string sucursal { get; set; }
        public string reparto { get; set; }
        public string preventa { get; set; }
        public string uuid { get; set; }
        public string serie { get; set; }
        public string folio { get; set; }
        public string codigo { get; set; }
        public string total { get; set; }
    }
}

/*
 * Holds one PagoTipo record: name, linked OperacionTipo id, Interno flag and account id, with
 * Nombre starting empty and every public property serialized.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]
    public class PagoTipoInfo : CatalogInfo
    {
        public PagoTipoInfo()
        {
            Nombre = string.Empty;
        }
        public string Nombre
        {
            get;
            set;
        }
        public int IdOperacionTipo
        {
            get;
            set;
        }

        public bool Interno
        {
            get;
            set;
        }
        public int IdCuenta
        {
            get;
            set;

        }
    }
}

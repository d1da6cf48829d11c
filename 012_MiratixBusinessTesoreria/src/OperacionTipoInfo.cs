/*
 * Holds one OperacionTipo record: name, Afectador text, the Interno and Desglozado flags, IdRacTit
 * and an account id, all serialized by Newtonsoft.Json.
 */
using Miratix.Kernel.Business;

using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]
    public class OperacionTipoInfo : CatalogInfo
    {
        /// <summary>
        /// Both strings start empty, not null; the flags start false and the ids zero.
        /// </summary>
        public OperacionTipoInfo()
        {
            Nombre = string.Empty;
            Afectador = string.Empty;
        }
        public string Nombre
        {
            get;
            set;
        }
        public string Afectador
        {
            get;
            set;
        }

        public bool Interno
        {
            get;
            set;
        }
        public bool Desglozado
        {
            get;
            set;
        }
        public int IdRacTit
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

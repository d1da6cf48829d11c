/*
 * Holds a counting-type catalog record that Json.NET serializes with every public member included.
 * Nombre, Descripcion and TAG all start as empty strings.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class TipoConteoInfo : CatalogInfo
    {
        #region Constructors

        public TipoConteoInfo()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
            TAG = string.Empty;
        }
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string TAG { get; set; }
        #endregion Propiedades
    }
}

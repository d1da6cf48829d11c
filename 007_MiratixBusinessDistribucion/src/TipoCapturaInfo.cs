/*
 * Holds a capture-type catalog record that Json.NET serializes with every public member included,
 * with Nombre and Descripcion both starting as empty strings.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class TipoCapturaInfo : CatalogInfo 
    {
        #region Constructors

        public TipoCapturaInfo() { 
            Nombre = string.Empty;
            Descripcion = string.Empty;
        }
        #endregion

        #region Properties
        public string Nombre { get; set; }
        public string Descripcion { get; set; }

        #endregion Properties
    }
}

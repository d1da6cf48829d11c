/*
 * Holds a crew-type catalog record that Json.NET serializes with every public member included.
 * Nombre and TipoTripulacion start empty, and IdPuesto starts at 0.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class TripulanteTipoInfo : CatalogInfo 
    {
        #region Constructors

        public TripulanteTipoInfo() { 
            Nombre = string.Empty;
            TipoTripulacion = string.Empty;
        }
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public string TipoTripulacion { get; set; }
        public int IdPuesto { get; set; }
        #endregion Propiedades
    }
}

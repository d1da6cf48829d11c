/*
 * Holds a catalog record that Json.NET serializes with every public member included. It carries a
 * name defaulted to empty, three related ids, an IdCuenta, and a coordinate pair stored as
 * single-precision floats.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CentrosInfo : CatalogInfo 
    {
        #region Constructors

        /// <summary>
        /// Only Nombre gets a default, so every id starts at 0 and both coordinates start at 0.0.
        /// </summary>
        public CentrosInfo() { 
            Nombre = string.Empty;
        }
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public int IdAreaInventario { get; set; }
        public int IdAlmacenProducto { get; set; }
        public int IdAlmacenTarimas { get; set; }
        public float Latitud { get; set; }
        public float Longigud { get; set; }
        public int IdCuenta { get; set; }        
        #endregion Propiedades
    }
}

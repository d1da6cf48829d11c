using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Payment type with an effect, a value and an optional linked product.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TipoPagoInfo : CatalogInfo{

        #region Constructors

        public TipoPagoInfo() {
            Nombre = string.Empty;
            Descripcion = string.Empty;
        }
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        /// <summary>
        /// Afectacion and the numeric fields are not initialised, so Afectacion starts as null.
        /// </summary>
        public string Afectacion { get; set; }
        public decimal Valor { get; set; }
        public int IdProducto { get; set; } 
        #endregion Propiedades
    }
}

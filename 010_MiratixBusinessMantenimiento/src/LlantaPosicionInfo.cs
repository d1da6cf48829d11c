/*
 * Catalog entry naming a tire position, with a Nombre that starts empty and an IdCuenta.
 * LlantaInfo embeds it as Posicion.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class LlantaPosicionInfo : CatalogInfo
    {
        #region Propiedades
        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        #endregion

        #region Constructor
        public LlantaPosicionInfo()
        {
            Nombre = string.Empty;
        }
        #endregion
    }
}

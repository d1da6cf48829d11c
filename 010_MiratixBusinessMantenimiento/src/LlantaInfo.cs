/*
 * Describes one tire: position, vehicle and part ids, DOT, Profundidad, a Refaccion flag and an
 * account. It embeds a PiezaInfo and a LlantaPosicionInfo. The constructor sets DOT to empty and
 * creates both objects, and JsonProperty lets deserialization fill them through their internal
 * setters.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class LlantaInfo : CatalogInfo
    {
        #region Propiedades
        public int IdLlantaPosicion { get; set; }
        public int IdVehiculo { get; set; }
        public int IdPieza { get; set; }
        public string DOT { get; set; }
        public decimal Profundidad { get; set; }
        public bool Refaccion { get; set; }
        public int IdCuenta { get; set; }
        [Newtonsoft.Json.JsonProperty()]
        public PiezaInfo Pieza { get; internal set; }
        [Newtonsoft.Json.JsonProperty()]
        public LlantaPosicionInfo Posicion { get; internal set; }
        #endregion

        #region Constructor
        public LlantaInfo()
        {
            DOT = String.Empty;
            Pieza = new PiezaInfo();
            Posicion = new LlantaPosicionInfo();
        }
        #endregion
    }
}

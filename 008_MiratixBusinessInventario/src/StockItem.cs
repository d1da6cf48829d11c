/*
 * Holds one article's stock row in a warehouse: available, reserved and in-transit quantities,
 * last, average and standard cost, min, max and reorder levels, location, inventory type, serial,
 * expiry and lot handling flags, valuation method and unit of measure name.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Inventario
{
    public class StockItem : TrackableItem
    {
        #region Constructors
        /// <summary>
        /// Only ID and four strings get values; quantities stay 0, flags false, and TipoInventario,
        /// MetodoValuacion and the Dspl strings stay null.
        /// </summary>
        public StockItem()
        {
            ID = 0;
            Codigo = string.Empty;
            Nombre = string.Empty;
            UnidadMedida = string.Empty;
            Ubicacion = string.Empty;
        }
        #endregion

        #region Properties 
        public decimal Disponible { get; set; }
        public decimal Apartado { get; set; }
        public decimal Transito { get; set; }
        public decimal UltimoCosto { get; set; }
        public decimal CostoPromedio { get; set; }
        public decimal CostoEstandar { get; set; }
        #endregion 

        public int ID { get; set; }
        public int IdArticuloStock { get; set; }
        public int IdAlmacen { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public decimal StockMinimo { get; set; }
        public decimal StockMaximo { get; set; }
        public decimal PuntoReorden { get; set; }
        public decimal Reserva { get; set; }
        public int IdUbicacion { get; set; }
        /// <summary>
        /// Ubicacion is a location name set only inside this assembly or by Json.NET through
        /// [JsonProperty]; IdUbicacion is writable by anyone and nothing here keeps the two in
        /// step.
        /// </summary>
        [JsonProperty]
        public string Ubicacion { get; internal set; }

        public int IdTipoInventario { get; set; }
        public string TipoInventario { get; set; }
        public bool ManejaSeries { get; set; }
        public bool ManejaCaducidad { get; set; }
        public bool ManejaLotes { get; set; }
        public string MetodoValuacion { get; set; }

        public string ManejaSeriesDspl { get; set; }
        public string ManejaCaducidadDspl { get; set; }
        public string ManejaLotesDspl { get; set; }
        public string MetodoValuacionDspl { get; set; }
        public string UnidadMedida { get; set; }
    }
}

/*
 * Catalog record that nests an EquipoInfo, a list of ClasificacionValor and a list of
 * VehiculoLlantaItem. Its string fields start empty and its lists start empty, not null.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;

namespace Miratix.Business.Mantenimiento
{
    public class VehiculoInfo : CatalogInfo, IClasificable
    {
        public VehiculoInfo()
        {
            Placas = string.Empty;
            Color = string.Empty;
            NumSerieMotor = string.Empty;
            // Allocated here because VehiculoService.GetDetail fills this instance in place and
            // does not assign a new one.
            Equipo = new EquipoInfo();
            Clasificaciones = new List<ClasificacionValor>();
            Llantas = new List<VehiculoLlantaItem>();
        }

        #region "Propiedades de Informacion"

        public int IdEquipo { get; set; }

        public string Placas { get; set; }

        public string Color { get; set; }

        public string NumSerieMotor { get; set; }

        public int IdCuenta { get; set; }

        [JsonProperty()]
        public EquipoInfo Equipo { get; internal set; }
        
        public List<ClasificacionValor> Clasificaciones { get; set; }
        #endregion

        /// <summary>
        /// Each item's State decides what VehiculoService.LlantasUpdate does with it.
        /// </summary>
        public List<VehiculoLlantaItem> Llantas { get; set; }
    }
}

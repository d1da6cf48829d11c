/*
 * Defines FrecuenciaInfo, a frequency catalog record that Json.NET serializes with every public
 * member included. It also defines FrecuenciaDia, a per-day visit flag linked back to the
 * frequency through its id.
 */
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class FrecuenciaInfo : CatalogInfo 
    {
        #region Constructors

        /// <summary>
        /// Only Nombre, Tipo and Clientes get defaults. Color, Area and Dias stay null until they
        /// are set, so code reading them has to check for null.
        /// </summary>
        public FrecuenciaInfo() {
            Nombre = string.Empty;
            Tipo = string.Empty;
            Clientes = new List<ClienteItem>();
        }
        #endregion

        #region Propiedades

        public string Nombre { get; set; }        
        public string Tipo { get; set; }
        public string Color { get; set; }
        public List<Position> Area { get; set; }

        public List<ClienteItem> Clientes { get; set; }
        public List<FrecuenciaDia> Dias { get; set; }
        #endregion
    }

    /// <summary>
    /// One row per day: Dia is a plain int with no range check here, and Visita marks whether that
    /// day is visited.
    /// </summary>
    public class FrecuenciaDia {
        public int identity { get; set; }        
        public int IdFrecuencia { get; set; }
        public int Dia { get; set; }
        public bool Visita { get; set; }
    }
}

/*
 * Holds a visit-frequency catalog record that Json.NET serializes with every public member
 * included. It has a name, one flag for each weekday, an area polygon as positions, a color string
 * and an IdCuenta. The constructor sets Nombre and Color to empty and Area to an empty list.
 */
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class FrecuenciaVisitaInfo : CatalogInfo 
    {
        #region Constructors

        public FrecuenciaVisitaInfo() { 
            Nombre = string.Empty;
            Area = new List<Position>();
            Color = string.Empty;
        }
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        /// <summary>
        /// The seven day flags are independent booleans that all start false. No rule here requires
        /// at least one of them to be set.
        /// </summary>
        public bool Lunes { get; set; }
        public bool Martes { get; set; }
        public bool Miercoles { get; set; }
        public bool Jueves { get; set; }
        public bool Viernes { get; set; }
        public bool Sabado { get; set; }
        public bool Domingo { get; set; }
        public List<Position> Area { get; set; }
        public string Color { get; set; }
        public int IdCuenta { get; set; }
        #endregion Propiedades
    }
}

/*
 * Holds a catalog record that Json.NET serializes with every public member included. It carries a
 * name, an account id, an IdEstVen, its frequency list and an area given as a list of positions.
 */
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class CelulaInfo : CatalogInfo 
    {

        #region Constructors

        /// <summary>
        /// A new record starts with an empty name and two empty lists, so callers can append to
        /// either list without a null check.
        /// </summary>
        public CelulaInfo() { 
            Nombre = string.Empty;
            Area = new List<Position>();
            Frecuencias = new List<FrecuenciaInfo>();
        }
        #endregion

        #region Propiedades

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        public int IdEstVen { get; set; }
           
        public List<FrecuenciaInfo> Frecuencias { get; set; }
        public List<Position> Area { get; set; }
        #endregion
    }
}

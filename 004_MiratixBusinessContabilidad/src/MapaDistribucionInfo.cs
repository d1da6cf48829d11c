/*
 * Header of a distribution map that owns its list of detail lines. Details starts as an empty
 * list, while the constructor does not set Concepto and CodeConcepto, so they stay null until
 * assigned.
 */
using System.Collections.Generic;

using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class MapaDistribucionInfo : CatalogInfo
    {
        public MapaDistribucionInfo()
        { 
            Nombre = string.Empty; 
            Details = new List<MapaDistribucionDetail>();
        }

        public string Nombre { get; set; }
        public int IdPolizaPerfil { get; set; }
        public string Concepto { get; set; }
        public string CodeConcepto { get; set; }
        public int IdEsquema { get; set; }

        public List<MapaDistribucionDetail> Details { get; set; }
    }
}

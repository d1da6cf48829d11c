/*
 * A catalog record holding a Nombre, a SegmentoNegocioInfo plus a separate IdSegmentoNegocio, and
 * lists of Articulo and Servicio entries.
 */
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Newtonsoft.Json;

namespace Miratix.Business.Compras {
    [JsonObject(MemberSerialization.OptOut)]
    public class CentroCostoInfo : CatalogInfo {
        /// <summary>
        /// Every reference member starts non-null, including an empty SegmentoNegocioInfo, so a new
        /// instance has no null references at this level.
        /// </summary>
        public CentroCostoInfo() {
            this.Nombre = string.Empty;
            this.Articulos = new List<Articulo>();
            this.Servicios = new List<Servicio>();
            this.SegmentoNegocio = new SegmentoNegocioInfo();
        }
        public string Nombre { get; set; }
        public SegmentoNegocioInfo SegmentoNegocio { get; set; }
        public int IdSegmentoNegocio { get; set; }
        public List<Articulo> Articulos;
        public List<Servicio> Servicios;
    }
}

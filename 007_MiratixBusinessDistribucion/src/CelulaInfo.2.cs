/*
 * Holds one Celulas catalog record: Nombre, IdCuenta, IdEstVen and the geographic Area as an
 * ordered list of Position points.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Geolocation;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    public class CelulaInfo : CatalogInfo
    {
        public CelulaInfo()
            : base()
        {
        }

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        public int IdEstVen { get; set; }

        [JsonPropertyAttribute]
        public List<Position> Area { get; set; }
    }
}

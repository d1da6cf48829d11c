/*
 * Catalog record naming a dataset and linking it to a scheme id, an assembly id and a class name;
 * both strings start empty, not null.
 */
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [JsonObject(MemberSerialization.OptOut)]
    public class DatasetInfo : CatalogInfo
    {
        public DatasetInfo()
        {
            Nombre = string.Empty;
            Clase = string.Empty;
        }
        public string Nombre { get; set; }
        public int IdEsquema { get; set; }
        public int IdEnsamblado { get; set; }
        public string Clase { get; set; }
    }

}

/*
 * Catalog entry for an external data source: its name, its connection string, and the
 * IdDatasourceType that the report facade uses to load its DatasourceTypeInfo.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class DatasourceInfo : CatalogInfo
    {
        public DatasourceInfo()
        {
            this.Nombre = string.Empty;
            this.CadenaConexion = string.Empty;
        }

        public string Nombre { get; set; }
        public string CadenaConexion { get; set; }
        public int IdDatasourceType { get; set; }
    }
}

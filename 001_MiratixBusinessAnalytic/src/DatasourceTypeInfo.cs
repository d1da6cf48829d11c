/*
 * Catalog entry for a data source type. Its Code is the value the report facade passes to
 * DataServices.AddDataSource.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class DatasourceTypeInfo : CatalogInfo
    {
        public DatasourceTypeInfo()
        {
            this.Nombre = string.Empty;
        }

        public string Nombre { get; set; }
    }
}

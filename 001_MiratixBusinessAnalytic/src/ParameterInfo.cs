/*
 * Catalog entry for a reusable query parameter. IdQuery links it to its query, and IdParameterType
 * links it to its type.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class ParameterInfo : CatalogInfo
    {
        public ParameterInfo()
        {
            this.Nombre = string.Empty;
            this.Label = string.Empty;
            this.Tag = string.Empty;
            this.DefaultValue = string.Empty;
            // ParameterType starts as a fresh empty type, so it is never null on a new instance.
            this.ParameterType = new ParameterTypeInfo();
        }

        public string Nombre { get; set; }
        public string Label { get; set; }
        public string Tag { get; set; }
        public string DefaultValue { get; set; }
        public int IdParameterType { get; set; }
        public int IdQuery { get; set; }

        public ParameterTypeInfo ParameterType { get; set; }
    }
}

/*
 * Catalog entry for a parameter type, holding a name, a type text and a tag. Every string starts
 * empty, so none of them is null.
 */
using System;

using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class ParameterTypeInfo : CatalogInfo
    {
        public ParameterTypeInfo()
        {
            this.Nombre = string.Empty;
            this.Type = string.Empty;
            this.Tag = string.Empty;
        }

        public string Nombre { get; set; }
        public string Type { get; set; }
        public string Tag { get; set; }
    }
}

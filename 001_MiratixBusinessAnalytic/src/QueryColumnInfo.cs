/*
 * Plain serializable pair naming a query result column and its type name. Both strings start
 * empty.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class QueryColumnInfo
    {
        public string Name { get; set; }
        public string TypeName { get; set; }

        public QueryColumnInfo()
        {
            this.Name = string.Empty;
            this.TypeName = string.Empty;
        }
    }
}

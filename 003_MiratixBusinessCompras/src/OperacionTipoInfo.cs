/*
 * Purchasing operation type that wraps the treasury operation type and adds a name and an internal
 * flag.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class OperacionTipoInfo : CatalogInfo
    {
        public OperacionTipoInfo()
        {
            Nombre = string.Empty;

            OperacionTipo = new Tesoreria.OperacionTipoInfo();
        }

        public string Nombre { get; set; }
        public bool Interno { get; set; }

        /// <summary>
        /// Qualified with Tesoreria so it refers to that type rather than this class. It can be
        /// assigned only inside the assembly or by Json.NET.
        /// </summary>
        [JsonProperty]
        public Tesoreria.OperacionTipoInfo OperacionTipo { get; internal set; }
    }
}

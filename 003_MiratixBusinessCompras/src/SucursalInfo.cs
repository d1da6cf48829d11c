/*
 * Purchasing view of a branch that wraps the kernel security branch as SucursalBase, which is
 * created empty on construction.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SucursalInfo : CatalogInfo
    {
        public SucursalInfo()
        {
            SucursalBase = new Kernel.Security.SucursalInfo();
        }

        public Kernel.Security.SucursalInfo SucursalBase { get; set; }
    }
}

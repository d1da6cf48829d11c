/*
 * Adds an account id to a Miratix.Kernel.Security.EmpresaInfo held in EmpresaBase.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EmpresaInfo : CatalogInfo
    {
        public EmpresaInfo()
        {
            // Full qualification is needed because this class has the same name; EmpresaBase
            // starts as a new object, not null.
            EmpresaBase = new Miratix.Kernel.Security.EmpresaInfo();
        }
        public int IdCuenta { get; set; }

        public Miratix.Kernel.Security.EmpresaInfo EmpresaBase { get; set; }
    }
}

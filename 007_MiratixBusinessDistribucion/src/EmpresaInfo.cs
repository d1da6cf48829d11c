/*
 * Holds a company record that Json.NET serializes with every public member included. It adds an
 * IdCuenta and wraps a security-side company object of the same simple name.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class EmpresaInfo : CatalogInfo
    {
        #region Constructors

        public EmpresaInfo()
        {
            // Fully qualified because a bare EmpresaInfo here would make the constructor build
            // itself recursively.
            EmpresaBase = new Miratix.Kernel.Security.EmpresaInfo();
        }
        #endregion

        #region Propiedades
        public int IdCuenta { get; set; }
        public Miratix.Kernel.Security.EmpresaInfo EmpresaBase { get; set; }
        #endregion Propiedades
    }
}

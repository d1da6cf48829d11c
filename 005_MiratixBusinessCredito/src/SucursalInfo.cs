/*
 * Branch entry for the credit module that adds a default cash register id and a ledger account to
 * a wrapped security-module SucursalInfo.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto SucursalInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SucursalInfo : CatalogInfo
    { 
        public SucursalInfo() {
            // Kernel.Security.SucursalInfo is a different type from this class despite the shared
            // name. It is created empty so SucursalBase is not null after construction.
            this.SucursalBase = new Kernel.Security.SucursalInfo();
        }

        #region IdCajaPredeterminada
        public int IdCajaPredeterminada { get; set; }
        #endregion IdCajaPredeterminada

        #region IdCuenta
        /// <summary>
        /// Id de la cuenta contable
        /// </summary>
        public int IdCuenta { get; set; }
        #endregion IdCuenta

        #region SucursalBase
        public Kernel.Security.SucursalInfo SucursalBase { get; set; }
        #endregion SucursalBase

    }
}

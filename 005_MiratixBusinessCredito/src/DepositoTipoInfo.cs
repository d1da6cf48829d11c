/*
 * Catalog entry for a deposit type, holding its name and the id of its ledger account.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;
using System;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto DepositoTipoInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DepositoTipoInfo : CatalogInfo
    {
        public DepositoTipoInfo()
        {
            // Nombre starts as an empty string, so a new entry carries no null name until a caller
            // sets one.
            this.Nombre = String.Empty;
        }

        #region  Properties

        #region Nombre

        public string Nombre { get; set; }

        #endregion

        #region IdCuenta

        public int IdCuenta { get; set; }

        #endregion

        #endregion
    }
}

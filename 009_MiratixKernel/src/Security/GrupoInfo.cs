/*
 * Editable user-group record that adds only a name to the shared catalog base.
 */
using System;
using System.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Kernel.Security
{
    [JsonObject(MemberSerialization.OptOut)]
    public class GrupoInfo : CatalogInfo
    {
        #region Protected Members
        /// <summary>
        /// Not public, so the opt-out JSON setting skips it; it stays null until other code fills
        /// it.
        /// </summary>
        protected internal DataTable _Procesos;
        #endregion
        #region Public Members
        public String Nombre { get; set; }
        #endregion
        #region Constructors
        public GrupoInfo()
        {
            this.Nombre = String.Empty;
        }
        #endregion
    }
}

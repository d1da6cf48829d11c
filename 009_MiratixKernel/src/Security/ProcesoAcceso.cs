/*
 * Process row extended with branch and module ids, a selection flag, its policies and a
 * change-state string.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Kernel.Security
{
    public class ProcesoAcceso : ProcesoItem, IChangeTracking
    {
        #region Public Members
        /// <summary>
        /// The setter is internal, so outside this assembly the state changes only through the
        /// three methods below, while the attribute still lets Json.NET set it when deserializing.
        /// </summary>
        [JsonProperty]
        public String State { get; internal set; }
        public Int32 _clientID { get; set; }
        public Int32 IdSucursal { get; set; }
        public Int32 IdModulo { get; set; }
        public Boolean Selected { get; set; }
        public List<PolicyAccess> Politicas { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// A new entry has ID 0, no policies and the state UNCHANGED.
        /// </summary>
        public ProcesoAcceso()
        {
            this.Politicas = new List<PolicyAccess>();
            this.ID = 0;
            this.State = "UNCHANGED";
        }
        #endregion
        #region Public Methods
        public virtual void Delete() { this.State = "DELETED"; }
        public virtual void SetAdded() { this.State = "ADDED"; }
        public virtual void SetModified() { this.State = "MODIFIED"; }
        #endregion
    }
}

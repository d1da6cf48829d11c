/*
 * Note-type catalog entry holding a name, a cobro type id and object, and its list of type-concept
 * links.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto NotaTipoInfo
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class NotaTipoInfo : CatalogInfo
    {
        public NotaTipoInfo()
        {
            this.Nombre = String.Empty; 
            // CobroTipo gets an empty object, but NotaTipoConceptos is not created here and stays
            // null until it is set.
            this.CobroTipo = new CobroTipoInfo();
        }

        #region  Properties

        #region Nombre
        public string Nombre { get; set; }
        #endregion

        #region IdCobroTipo
        public int IdCobroTipo { get; set; }
        #endregion

        #region NotaTipoConceptos
        [JsonProperty]
        public List<NotaTipoConcepto> NotaTipoConceptos { get; set; }
        #endregion NotaTipoConceptos

        #region CobroTipo
        /// <summary>
        /// Because the setter is internal, code outside this assembly can read CobroTipo but not
        /// replace it. IdCobroTipo is a separate value.
        /// </summary>
        public CobroTipoInfo CobroTipo { get; internal set; }
        #endregion CobroTipo

        #endregion
    }
}

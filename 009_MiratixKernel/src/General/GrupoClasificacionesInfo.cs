/*
 * Holds a classification group and the classifications it contains, plus flags for whether the
 * group is required or binary.
 */
namespace Miratix.Kernel.General
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    using Miratix.Data;

    using Miratix.Kernel.Business;

    #endregion

    /// <summary>
    /// Marked Serializable for binary or runtime serialization, unlike the sibling info types,
    /// which use JSON attributes.
    /// </summary>
    [Serializable]
    public class GrupoClasificacionesInfo : CatalogInfo
    {
        #region Constructor's

        public GrupoClasificacionesInfo()
        {
            this.Nombre = String.Empty;
            // Starts as an empty list, so callers can add items without a null check.
            this.Clasificaciones = new List<Clasificacion>();
        }

        #endregion

        #region Properties

        public String Nombre { get; set; }
        public String Entidad { get; set; }
        public Boolean Requerido { get; set; }
        public Boolean Binario { get; set; }

        public List<Clasificacion> Clasificaciones { get; set; }

        #endregion
    }
}

namespace Miratix.Kernel.General
{
    #region Directivas
    using System;
    using System.Collections.Generic;
    using Miratix.Kernel.Geolocation;
    using Newtonsoft.Json;

    using Miratix.Kernel.Business;
    #endregion

    [JsonObject(MemberSerialization.OptOut)]
    public class CodigoPostalInfo : CatalogInfo
    {
        #region Constructor's
        public CodigoPostalInfo()
        {
            this.CodigoPostal = String.Empty;
            this.Referencia = String.Empty;

            // Area starts empty; Update only sends it once it has more than three vertices.
            this.Area = new List<Position>();
        }
        #endregion
        #region Propiedades
        /// <summary>
        /// Codigo Postal
        /// </summary>
        public String CodigoPostal { get; set; }

        /// <summary>
        /// Referencia del Codigo Postal
        /// </summary>
        public String Referencia { get; set; }

        /// <summary>
        /// Identificador del Estado
        /// </summary>
        public Int32 IdEstado { get; set; }

        /// <summary>
        /// Area Geografica del CP
        /// </summary>
        public List<Position> Area { get; set; }

        #endregion
    }
}

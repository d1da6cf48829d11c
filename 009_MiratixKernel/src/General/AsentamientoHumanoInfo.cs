/*
 * Holds the editable fields of one human settlement catalog entry, which the catalog service reads
 * and writes.
 */
namespace Miratix.Kernel.General
{
    #region Using Directives

    using System;

    using Newtonsoft.Json;

    using Miratix.Kernel.Business;

    #endregion

    /// <summary>
    /// OptOut serialization writes every public property to JSON unless a member is explicitly
    /// excluded.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class AsentamientoHumanoInfo : CatalogInfo
    {
        #region Constructor's

        /// <summary>
        /// Strings start empty rather than null, and the three IDs default to 0.
        /// </summary>
        public AsentamientoHumanoInfo()
        {
            this.Nombre              = String.Empty;
            this.CodigoPostal        = String.Empty;
        }

        #endregion

        #region Propiedades

        public String Nombre { get; set; }

        public Int32 IdPoblacion { get; set; }

        public Int32 IdMunicipio { get; set; }

        public Int32 IdTipoAsentamiento {get;set;}

        public String CodigoPostal { get; set; }

        #endregion
    }
}

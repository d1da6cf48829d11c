/*
 * Holds the editable fields of a format catalog entry, including a reference to its attached file.
 */
namespace Miratix.Kernel.General
{
    #region Directivas

    using System;
    using Newtonsoft.Json;

    using Miratix.Kernel.Business;

    #endregion

    [JsonObject(MemberSerialization.OptOut)]
    public class FormatoInfo : CatalogInfo
    {

        #region Constructor's

        public FormatoInfo()
        {
            this.Nombre = String.Empty;
            // The file object is created up front so that Archivo is never null on a new instance.
            this.Archivo = new Kernel.Business.FileInfo();
        }

        #endregion

        #region Propiedades

        public String Nombre { get; set; }

        public Int32 IdFormatoTipo { get; set; }

        /// <summary>
        /// Stored as a string here, whereas the list item type holds the same identifier as a Guid.
        /// </summary>
        public String IdArchivo { get; set; }

        public Business.FileInfo Archivo { get; set; }

        #endregion
    }
}

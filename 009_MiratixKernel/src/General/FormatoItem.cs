/*
 * Represents one row of the format catalog list, with the standard catalog item fields plus the
 * attached file's identifier.
 */
namespace Miratix.Kernel.General
{
    #region Directivas

    using System;
    using Newtonsoft.Json;
    using Miratix.Kernel.Business;

    #endregion

    public class FormatoItem : ICatalogItem
    {

        #region ICatalogItem Members

        public Int32 ID { get; set; }

        public String Codigo { get; set; }

        public String Nombre { get; set; }

        public Boolean Activo { get; set; }

        public String Estatus { get; set; }

        #endregion


        /// <summary>
        /// A Guid here, so a list-mapping source column must convert to Guid.
        /// </summary>
        public Guid IdArchivo { get; set; }

    }
}

/*
 * Represents one row of the classification group catalog list, carrying only the standard catalog
 * item fields.
 */
namespace Miratix.Kernel.General
{
    #region Using Directives

    using System;
    using Newtonsoft.Json;

    using Miratix.Kernel.Business;

    #endregion

    /// <summary>
    /// Implements the catalog item contract so list queries can map rows into this type.
    /// </summary>
    public class GrupoClasificacionesItem : ICatalogItem
    {
        #region ICatalogItem Members

        public Int32 ID { get; set; }

        public String Codigo { get; set; }

        public String Nombre { get; set; }

        public Boolean Activo { get; set; }

        public String Estatus { get; set; }
        #endregion
    }
}

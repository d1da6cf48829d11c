using System.Collections.Generic;
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Clase para el manejo de los <c> MetaAlmacenes </c> 
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class MetaAlmacenInfo : CatalogInfo
    {
        #region Constructors
        /// <summary>
        /// Constructor por defecto 
        /// </summary>
        public MetaAlmacenInfo()
        {
            Nombre = string.Empty;
            AlmacenesSucursal = new List<MetaAlmacenSucursalItem>();
        }
        #endregion
        #region Propiedades
        /// <summary>
        /// Propiedad que contiene el nombre del <c> MetaAlmacen </c> 
        /// </summary>
        public string Nombre { get; set; }

        /// <summary>
        /// Atributo para obtener los <c> Almacenes </c> que pertenecen al meta almacen
        /// </summary> 
        [JsonProperty]
        public List<MetaAlmacenSucursalItem> AlmacenesSucursal { get; set; }
        #endregion
    }
    #region Item
    /// <summary>
    /// Clase para el manejo de los <c> Almacenes </c> 
    /// </summary>
    public class MetaAlmacenSucursalItem
    {
        /// <summary>
        /// Constructir por defecto 
        /// </summary>
        public MetaAlmacenSucursalItem()
        {
            // Names start empty so display code gets no null text.
            NombreSucursal = string.Empty;
            NombreAlmacen = string.Empty;
            NombreArea = string.Empty;
        }
        /// <summary>
        /// Propiedad que obtiene el ID de la sucursal que contiene al almacen 
        /// </summary>
        public int IdSucursal { get; set; }
        /// <summary>
        /// Propiedad que obtiene el nombre de la sucursal que contiene al almacen 
        /// </summary>
        public string NombreSucursal { get; set; }
        /// <summary>
        /// Propiedad que obtiene el Id del almacen
        /// </summary>
        public int IdAlmacen { get; set; }
        /// <summary>
        /// Propiedad que obtiene el nombre del almacen
        /// </summary>
        public string NombreAlmacen { get; set; }
        /// <summary>
        /// Propiedad que obtiene el Id del area del almacen
        /// </summary>
        public int IdArea { get; set; }
        /// <summary>
        /// Propiedad que obtiene el nombre del area del almacen 
        /// </summary>
        public string NombreArea { get; set; }
    }
    #endregion
}

using System;
using System.Runtime.Serialization;
using Miratix.Kernel.Business;
using Miratix.Business.Ventas;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Contiene la entidad para el objetos de carga física por producto.
    /// </summary>
    [Serializable]
    public class CargaFisicaProductoInfo : TrackableItem
    {

        #region Propiedades

		/// <summary>
		/// ID del detalle.
		/// </summary>
		[DataMember]
		public int ID { get; set; }

		/// <summary>
		/// ID del producto de referencia del detalle.
		/// </summary>
		[DataMember]
		public int IdProducto { get; set; }

		/// <summary>
		/// ID del artículo.
		/// </summary>
		[DataMember]
		public int IdArticulo { get; set; }
        
		/// <summary>
        /// Cantidad del sistema.
        /// </summary>
        [DataMember]
        public decimal Cantidad { get; set; }

		/// <summary>
		/// Tipo de conteo de la ruta.
		/// </summary>
		[DataMember]
		public int IdTipoConteo { get; set; }

		/// <summary>
        /// Objeto que contiene información del producto.
        /// </summary>
        [DataMember]
        public ProductosInfo Producto { get; set; }

		/// <summary>
		/// Informacion del artículo (Sólo en lectura)
		/// </summary>
		[DataMember]
		public ArticuloInfo Articulo { get; set; }
        #endregion
    }
}

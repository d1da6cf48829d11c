using System;
using System.Runtime.Serialization;
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Contiene los renglones de la entidad.
	/// </summary>
	[Serializable]
	public partial class ConteoDetail : DocumentDetail
	{
		#region Properties
		/// <summary>
		/// Identificador del tipo de conteo
		/// </summary>
		[DataMember]
		public int IdTipoConteo { get; set; }

		/// <summary>
		/// ID del producto
		/// </summary>
		[DataMember]
		public int IdProducto { get; set; }

		/// <summary>
		/// Cantidad.
		/// </summary>
		[DataMember]
		public decimal Cantidad { get; set; }

		/// <summary>
		/// Cantidad base.
		/// </summary>
		[DataMember]
		public decimal CantidadBase { get; set; }

		/// <summary>
		/// Cantidad de venta.
		/// </summary>
		[DataMember]
		public decimal CantidadVta { get; set; }

		/// <summary>
		/// Cantidad base de venta.
		/// </summary>
		[DataMember]
		public decimal CantidadVtaBase { get; set; }

		/// <summary>
		/// Conteo del producto.
		/// </summary>
		[DataMember]
		public decimal Conteo { get; set; }

		/// <summary>
		/// Faltante del producto.
		/// </summary>
		[DataMember]
		public decimal Faltante { get; set; }

		/// <summary>
		/// Solo en lectura del tipo de conteo
		/// </summary>
		[DataMember]
		public TipoConteoInfo TipoConteo { get; set; }

		/// <summary>
		/// Solo en lectura del producto
		/// </summary>
		[DataMember]
		public ProductosInfo Producto { get; set; }

		/// <summary>
		/// Solo en lectura del código del producto
		/// </summary>
		[DataMember]
		public string Codigo { get; set; }

		/// <summary>
		/// Solo en lectura del nombre del producto
		/// </summary>
		[DataMember]
		public string Nombre { get; set; }

		#endregion

		#region Constructors
		/// <summary>
		/// The read-only references start as empty objects instead of null, so reading their
		/// members is safe before loading.
		/// </summary>
		public ConteoDetail()
			: base()
		{
			this.TipoConteo = new TipoConteoInfo();
			this.Producto = new ProductosInfo();
			this.Codigo = string.Empty;
			this.Nombre = string.Empty;
		}
		#endregion

	}
}

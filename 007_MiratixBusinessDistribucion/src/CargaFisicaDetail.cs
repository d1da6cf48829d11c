using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Contiene los renglones de la entidad.
	/// </summary>
	[Serializable]
    public class CargaFisicaDetail : DocumentDetail
	{

		#region Properties

		/// <summary>
		/// Identificador del documento.
		/// </summary>
		[DataMember]
		public string IdDocumento { get; set; }

		/// <summary>
		/// Fecha del documento.
		/// </summary>
		[DataMember]
		public DateTime FechaDocumento { get; set; }

		/// <summary>
		/// Identificador del traspaso.
		/// </summary>
		[DataMember]
		public string IdTraspaso { get; set; }

		/// <summary>
		/// Fecha del traspaso.
		/// </summary>
		[DataMember]
		public DateTime FechaTraspaso { get; set; }

		/// <summary>
		/// Documento de origen de la carga.
		/// </summary>
		[DataMember]
		public string Origen { get; set; }

		/// <summary>
		/// Fecha en la que se apartó el producto.
		/// </summary>
		[DataMember]
		public DateTime FechaApartado { get; set; }

		/// <summary>
		/// Fecha en la que se cargó el producto.
		/// </summary>
		[DataMember]
		public DateTime FechaCarga { get; set; }

		/// <summary>
		/// Detalles en coleccion.
		/// </summary>
		[DataMember]
		public CargaFisicaDocumentsDet DocumentsDet { get; set; }
		
		#endregion

		#region Constructors

		/// <summary>
		/// Inicializa los componentes.
		/// </summary>
		public CargaFisicaDetail()
		{
			// String fields start empty rather than null, so they serialize and compare safely
			// before any data is loaded.
			IdDocumento = string.Empty;
			IdTraspaso = string.Empty;
			// The collection is created here so that callers can add products without a null
			// check.
			DocumentsDet = new CargaFisicaDocumentsDet();
			Origen = string.Empty;
		}
		#endregion

		#region Subentidades Detalles

		/// <summary>
		/// Contiene la informacion de los detalles de la entidad documentos.
		/// </summary>
		[Serializable]
		public class CargaFisicaDocumentsDet : Collection<ProductoItem>
		{
			/// <summary>
			/// Builds and appends a product with only its id and quantity set. Code and Nombre keep
			/// their empty defaults. Unlike CobranzaDocumentoDet.Add, the item is not marked as
			/// added.
			/// </summary>
			public ProductoItem Add(int idProducto, decimal cantidad)
			{
				ProductoItem producto = new ProductoItem();
				producto.IdProducto = idProducto;
				producto.Cantidad = cantidad;
				this.Add(producto);

				return producto;
			}
		}

		/// <summary>
		/// Contiene la información de los detalles de documento.
		/// </summary>
		[Serializable]
		public class ProductoItem : TrackableItem
		{
			#region ProductoItem Properties
			

			/// <summary>
			/// Row identifier of the line.
			/// </summary>
			[DataMember]
			public int ID { get; set; }

			[DataMember]
			public int NumeroRef { get; set; }

			[DataMember]
			public int IdProducto { get; set; }

			[DataMember]
			public decimal Cantidad { get; set; }

			[DataMember]
			public string Codigo { get; set; }

			[DataMember]
			public string Nombre { get; set; }

			[DataMember]
			public ProductosInfo Producto { get; set; }
			#endregion

			#region ProductoItem Constructors
			/// <summary>
			/// Text fields start empty. The Producto reference starts null.
			/// </summary>
			public ProductoItem()
			{
				Codigo = string.Empty;
				Nombre = string.Empty;
			}
			#endregion
		}
		#endregion

    }
}

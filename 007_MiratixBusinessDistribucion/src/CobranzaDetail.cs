using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Contiene los renglones de la entidad.
	/// </summary>
	[Serializable]
    public class CobranzaDetail : DocumentDetail
	{
		#region Propiedades

		/// <summary>
		/// Id del tipo de pago del detalle.
		/// </summary>
		[DataMember]
		public int IdTipoPago { get; set; }

		/// <summary>
		/// Importe total de los documentos.
		/// </summary>
		[DataMember]
		public decimal Importe
		{
			// Derived from DocumentsDet. For example, documents of 100 and 50.25 give 150.25. An
			// empty collection gives 0.
			get { return this.DocumentsDet.Sum(r => r.Importe); }
		}

		/// <summary>
		/// Monto del pago del tipo de pago del detalle.
		/// </summary>
		[DataMember]
		public decimal Monto { get; set; }

		/// <summary>
		/// Origen del documento.
		/// </summary>
		[DataMember]
		public string Origen { get; set; }

        /// <summary>
		/// Solo en lectura del tipo de pago.
		/// </summary>
		[DataMember]
        public TipoPagoInfo TipoPago { get; set; }

		/// <summary>
		/// Detalles en coleccion.
		/// </summary>
		[DataMember]
		public CobranzaDocumentoDet DocumentsDet { get; set; }
		
		#endregion

		#region Constructors

		/// <summary>
		/// Inicializa los componentes.
		/// </summary>
		public CobranzaDetail()
		{
			// DocumentsDet is created here because Importe sums it and would throw if it were
			// null.
			Origen = string.Empty;
			DocumentsDet = new CobranzaDocumentoDet();
		}
		#endregion

		#region Subentidades Detalles

		/// <summary>
		/// Contiene la informacion de los detalles de la entidad documentos.
		/// </summary>
		[Serializable]
		public class CobranzaDocumentoDet : Collection<DocumentoItem>
		{
			/// <summary>
			/// Agrega un nuevo documento.
			/// </summary>
			/// <param name="idDocumento">Identificador del documento.</param>
			/// <param name="importe">Importe del docuemnto.</param>
			/// <returns></returns>
			public DocumentoItem Add(string idDocumento, DateTime fecha, decimal importe = 0)
			{
				// Each added document is marked as added, so that change tracking treats it as a
				// new row. importe defaults to 0.
				DocumentoItem item = new DocumentoItem();
				item.IdDocumento = idDocumento;
				item.FechaDocumento = fecha;
				item.Importe = importe;
				item.SetAdded();
				this.Add(item);

				return item;
			}
		}

		/// <summary>
		/// Contiene la información de los detalles de documento.
		/// </summary>
		[Serializable]
		public class DocumentoItem : TrackableItem
		{
			#region DocumentoItem Properties
			/// <summary>
			/// Identificador del documento.
			/// </summary>
			[DataMember]
			public int ID { get; set; }

			/// <summary>
			/// Identificador del documento de venta.
			/// </summary>
			[DataMember]
			public string IdDocumento { get; set; }

			/// <summary>
			/// Fecha del documento.
			/// </summary>
			[DataMember]
			public DateTime FechaDocumento { get; set; }

			/// <summary>
			/// Importe del documento.
			/// </summary>
			[DataMember]
			public decimal Importe { get; set; }
			#endregion

			#region DocumentoItem Constructors
			public DocumentoItem()
			{

			}
			#endregion
		}
		#endregion

    }
}

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
	/// <summary>
	/// Contiene la entidad carga física.
	/// </summary>
	[Serializable]
	[JsonObject()]
    public class CargaFisicaInfo : DocumentInfo<CargaFisicaDetail>
	{
		#region Propiedades

		/// <summary>
		/// Identificador de la ruta de reparto.
		/// </summary>
		[DataMember]
		public int IdRutaReparto { get; set; }

		/// <summary>
		/// Identificador del almacén de descarga origen.
		/// </summary>
		[DataMember]
		public int IdAlmacen { get; set; }

		/// <summary>
		/// Identificador del almacén destino
		/// </summary>
		[DataMember]
		public int IdAlmacenCarga { get; set; }

		/// <summary>
		/// Folio de la transferencia de inventario.
		/// </summary>
		[DataMember]
		public string IdTraspaso { get; set; }

		/// <summary>
		/// Fecha de la transferencia de inventario.
		/// </summary>
		[DataMember]
		public DateTime FechaTraspaso { get; set; }

		/// <summary>
		/// Productos de la carga física.
		/// </summary>
		[DataMember]
		public List<CargaFisicaProductoInfo> Productos { get; set; }

		#endregion

		#region Constructores

		/// <summary>
		/// Inicializa los componentes.
		/// </summary>
		public CargaFisicaInfo()
            : base()
		{
            // Productos starts as an empty list, so a new load serializes with an empty array
            // instead of null.
            IdTraspaso = string.Empty;
			Productos = new List<CargaFisicaProductoInfo>();
		}
		#endregion


	}
}

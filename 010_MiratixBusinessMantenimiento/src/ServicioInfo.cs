using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region ServicioInfo

	/// <summary>
	/// Represents the business entity with the information of the list Servicios.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ServicioInfo : CatalogInfo
	{
		#region Constructors

		/// <summary>
		/// Only the strings are initialized. TiempoEstimado, RecursoNecesario, Frecuencia and the
		/// ids start at 0, so a new service has no frequency and no estimated time until they are
		/// set.
		/// </summary>
		public ServicioInfo()
		{
			// Nombre and Descripcion start empty rather than null.
			Nombre = string.Empty;
			Descripcion = string.Empty;
		}

		#endregion

		#region Properties
        
		/// <summary>
		/// Obtiene y establece el Nombre del Servicio
		/// </summary>
		public string Nombre { get; set; }

		/// <summary>
		/// Obtiene y establece la Descripcion del Servicio
		/// </summary>
		public string Descripcion { get; set; }

		/// <summary>
		/// Obtiene y establece el Tiempo Estimado que tardará el  Servicio
		/// </summary>
		public decimal TiempoEstimado { get; set; }

		/// <summary>
		/// Obtiene y establece el Recurso Necesario que trabajará el Servicio
		/// </summary>
		public int RecursoNecesario { get; set; }

		/// <summary>
		/// Obtiene y establece el ID del Tipo de Servicio del Servicio
		/// </summary>
		public int IdServicioTipo { get; set; }

		/// <summary>
		/// Obtiene y establece el ID del Tipo de Orden del Servicio
		/// </summary>
		public int IdTipoOrden { get; set; }

		/// <summary>
		/// Obtiene y establece la Frecuencia del Servicio
		/// </summary>
		public int Frecuencia { get; set; }
		#endregion
	}
	#endregion
}

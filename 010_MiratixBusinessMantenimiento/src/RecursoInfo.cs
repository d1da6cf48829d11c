using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region RecursoInfo

	/// <summary>
	/// Represents the business entity with the information of the catalog Recursos.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class RecursoInfo : CatalogInfo
	{
		#region Constructors

		/// <summary>
		/// Only Nombre is initialized. The ids default to 0 and CostoHora to 0m until they are
		/// loaded.
		/// </summary>
		public RecursoInfo()
		{
			Nombre = string.Empty;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Obtiene y establece el Nombre del Recurso
		/// </summary>
		public string Nombre { get; set; }
		
		/// <summary>
		/// Obtiene y establece el ID del Empleado del Recurso
		/// </summary>
		public int IdEmpleado { get; set; }

		/// <summary>
		/// Obtiene y establece el ID de la Localizacion del Recurso
		/// </summary>
		public int IdLocalizacion { get; set; }

		/// <summary>
		/// Obtiene y establece el ID del Tipo de Servicio del Recurso
		/// </summary>
		public int IdTipoServicio { get; set; }

		/// <summary>
		/// Obtiene y establece el Costo de la Hora del Recurso
		/// </summary>
		public decimal CostoHora { get; set; }
		#endregion
	}
	#endregion
}

using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region TipoOrdenInfo

	/// <summary>
	/// Represents the business entity with the information of the list Tipos de Orden.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TipoOrdenInfo : CatalogInfo
	{
		#region Constructors

		/// <summary>
		/// Nombre and Descripcion start empty rather than null.
		/// </summary>
		public TipoOrdenInfo()
		{
			Nombre = string.Empty;
			Descripcion = string.Empty;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Obtiene y establece el Nombre del Tipo de Orden
		/// </summary>
		public string Nombre { get; set; }
 
		/// <summary>
		/// Obtiene y establece la Descripcion del Tipo de Orden
		/// </summary>
		public string Descripcion { get; set; }
		#endregion
	}
	#endregion
}

using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region LocalizacionTipoInfo

	/// <summary>
	/// Represents the business entity with the information of the Estadios - Tipos Casetas.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class LocalizacionTipoInfo : CatalogInfo
	{
		#region Constructors

		/// <summary>
		/// Starts Nombre as empty rather than null, so a new instance serializes and binds without
		/// null checks.
		/// </summary>
		public LocalizacionTipoInfo()
		{
			Nombre = string.Empty;
		}

		#endregion

		#region Properties
        
        /// <summary>
		/// Obtiene y establece el Nombre del Estadio - Tipo Caseta
		/// </summary>
		public string Nombre { get; set; }

        /// <summary>
		/// Obtiene y establece el ID de la cuenta del Estadio - Tipo Caseta
		/// </summary>
		public int IdCuenta { get; set; }

		#endregion
	}
	#endregion
}

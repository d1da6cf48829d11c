using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region TipoLicenciaInfo

	/// <summary>
	/// Represents the business entity with the information of the list Tipos de Licencia.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TipoLicenciaInfo : CatalogInfo
	{
		#region Constructors

        /// <summary>
        /// The strings start empty rather than null. Temporal defaults to false.
        /// </summary>
        public TipoLicenciaInfo()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
            TipoDestino = string.Empty;
        }

		#endregion

		#region Properties

		/// <summary>
		/// Obtiene y establece el Nombre del Tipo de Licencia
		/// </summary>
		public string Nombre { get; set; }

		/// <summary>
		/// Obtiene y establece la Descripcion del Tipo de Licencia
		/// </summary>
		public string Descripcion { get; set; }
 
		/// <summary>
		/// Obtiene y establece el Tipo del Destino del Tipo de Licencia
		/// </summary>
		public string TipoDestino { get; set; }

		/// <summary>
		/// Obtiene y establece la Temporalidad del Tipo de Licencia
		/// </summary>
		public bool Temporal { get; set; }
		#endregion
	}
	#endregion
}

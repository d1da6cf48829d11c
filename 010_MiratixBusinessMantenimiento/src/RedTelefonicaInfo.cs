using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region RedTelefonicaInfo

	/// <summary>
	/// Represents the business entity with the information of the catalog Redes Telefonicas.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class RedTelefonicaInfo : CatalogInfo
	{
		#region Constructors

        /// <summary>
        /// Nombre starts empty rather than null, and IdCuenta defaults to 0 until it is assigned.
        /// </summary>
        public RedTelefonicaInfo()
        {
			Nombre = string.Empty;
        }

		#endregion

		#region Properties

		/// <summary>
		/// Obtiene y establece el Nombre de la Red Telefonica
		/// </summary>
		public string Nombre { get; set; }

        /// <summary>
		/// Obtiene y establece el ID de la cuenta de la Red Telefonica
		/// </summary>
		public int IdCuenta { get; set; }
		#endregion

	}
	#endregion
}

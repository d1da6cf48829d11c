using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region PropietarioInfo

	/// <summary>
	/// Represents the business entity with the information of the catalog Propietarios.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class PropietarioInfo : CatalogInfo
	{
		#region Constructors

        /// <summary>
        /// Persona is created empty so callers can read the contact's data without a null check.
        /// Only this assembly can replace it.
        /// </summary>
        public PropietarioInfo()
        {
            Nombre = string.Empty;
            Persona = new PersonaInfo();
        }

		#endregion

		#region Properties

		/// <summary>
		/// Obtiene y establece el Nombre del Propietario
		/// </summary>
		public string Nombre { get; set; }

        /// <summary>
		/// Obtiene y establece el ID del Contacto del Propietario
		/// </summary>
		public int IdContacto { get; set; }

        /// <summary>
        /// JsonProperty lets Newtonsoft.Json set this property through its internal setter.
        /// </summary>
        [JsonProperty]
        public PersonaInfo Persona {get; internal set;}

		#endregion

	}
	#endregion
}

using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region SoftwareContactoInfo

	/// <summary>
	/// Represents the business entity with the information of the catalog Software Contactos.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SoftwareContactoInfo : CatalogInfo
	{
		#region Constructors

        /// <summary>
        /// Persona is created empty so contact data can be read without a null check. IdContacto
        /// and IdSoftware start at 0.
        /// </summary>
        public SoftwareContactoInfo()
        {
            this.Nombre = string.Empty;
            this.Persona = new PersonaInfo();
        }

		#endregion

		#region Properties

		/// <summary>
		/// Obtiene y establece el Nombre del Software Contacto
		/// </summary>
		public string Nombre { get; set; }

		/// <summary>
		/// Obtiene y establece el ID del Contacto del Software Contacto
		/// </summary>
		public int IdContacto { get; set; }

		/// <summary>
		/// Obtiene y establece el ID del Software del Software Contacto
		/// </summary>
		public int IdSoftware { get; set; }

        /// <summary>
        /// JsonProperty lets Newtonsoft.Json fill Persona through its internal setter.
        /// </summary>
        [JsonProperty]
        public PersonaInfo Persona { get; internal set; }

		#endregion

	}
	#endregion
}

using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region PoliticaInfo

	/// <summary>
	/// Represents the business entity with the information of the list Politicas.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class PoliticaInfo : CatalogInfo
	{
		#region Constructors

        /// <summary>
        /// All string members start empty rather than null. DefaultValue keeps the bool default,
        /// false.
        /// </summary>
        public PoliticaInfo()
        {
            Nombre = string.Empty;
            // KeyPolitica starts empty like the other strings, so a new policy has no key until
            // one is assigned.
            KeyPolitica = string.Empty;
            Descripcion = string.Empty;
            Tipo = string.Empty;
        }

		#endregion

		#region Properties

		/// <summary>
		/// Obtiene y establece el Nombre de la Politica
		/// </summary>
		public string Nombre { get; set; }

        /// <summary>
		/// Obtiene y establece la KeyPolitica de la Politica
		/// </summary>
		public string KeyPolitica { get; set; }

        /// <summary>
		/// Obtiene y establece el DefaultValue de la Politica
		/// </summary>
		public bool DefaultValue { get; set; }

        /// <summary>
		/// Obtiene y establece la Descripcion de la Politica
		/// </summary>
		public string Descripcion { get; set; }

        /// <summary>
		/// Obtiene y establece el Tipo de la Politica
		/// </summary>
		public string Tipo { get; set; }
		#endregion

	}
	#endregion
}

using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	/// <summary>
	/// Represents the business entity with the information of the catalog Sistemas.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SistemaInfo : CatalogInfo
	{
		#region Constructors

		/// <summary>
		/// A new system defaults to the Informatica service type instead of the enum's zero value.
		/// Marca is created empty so it can be read without a null check.
		/// </summary>
		public SistemaInfo()
		{
			Nombre = string.Empty;
            this.Marca = new MarcaInfo();
            this.IdServicioTipo = ServicioTipo.Informatica;
		}

		#endregion

		#region Properties
        
		/// <summary>
		/// Obtiene y establece el Nombre del Sistema
		/// </summary>
		public string Nombre { get; set; }

        /// <summary>
		/// Obtiene y establece el Tipo de Servicio al que pertenece el Sistema
		/// </summary>
		public ServicioTipo IdServicioTipo { get; set; }
        
		/// <summary>
		/// Obtiene y establece el ID de la Marca del Sistema
		/// </summary>
        public int IdMarca { get; set; }

        /// <summary>
        /// JsonProperty lets Newtonsoft.Json set Marca through its internal setter.
        /// </summary>
        [JsonProperty]
        public MarcaInfo Marca { get; internal set; }

		#endregion
	}
}

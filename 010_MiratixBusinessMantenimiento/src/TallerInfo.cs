using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Business.Inventario;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region TallerInfo

	/// <summary>
	/// Represents the business entity with the information of the catalog Talleres.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TallerInfo : CatalogInfo
	{
		#region Constructors

		/// <summary>
		/// All three warehouses are created empty so their members can be read without null checks.
		/// Each one is paired with its own id property.
		/// </summary>
		public TallerInfo()
		{
			Nombre = string.Empty;
            // Almacen, AlmacenRefaccion and AlmacenRefaccionUsada are distinct objects, so
            // changing one never affects the others.
            this.Almacen = new AlmacenInfo();
            this.AlmacenRefaccion = new AlmacenInfo();
            this.AlmacenRefaccionUsada = new AlmacenInfo();
		}

		#endregion

		#region Properties
        
		/// <summary>
		/// Obtiene y establece el Nombre del Taller
		/// </summary>
		public string Nombre { get; set; }

		/// <summary>
		/// Obtiene y establece el ID de la Localizacion del Taller
		/// </summary>
		public int IdLocalizacion { get; set; }

		/// <summary>
		/// Obtiene y establece el ID del Almacen del Taller
		/// </summary>
		public int IdAlmacen { get; set; }
        /// <summary>
        /// JsonProperty lets Newtonsoft.Json set these warehouses through their internal setters.
        /// </summary>
        [JsonProperty]
        public AlmacenInfo Almacen { get; internal set; }
		/// <summary>
		/// Obtiene y establece el ID del Almacen Refaccion del Taller
		/// </summary>
		public int IdAlmacenRefaccion { get; set; }
        [JsonProperty]
        public AlmacenInfo AlmacenRefaccion { get; internal set; }
		/// <summary>
		/// Obtiene y establece el ID del Almacen Refaccion Usada del Taller
		/// </summary>
		public int IdAlmacenRefaccionUsada { get; set; }
        [JsonProperty]
        public AlmacenInfo AlmacenRefaccionUsada { get; internal set; }
		/// <summary>
		/// Obtiene y establece el ID del Tipo de Servicio del Taller
		/// </summary>
		public int IdTipoServicio { get; set; }
		#endregion
	}
	#endregion
}

using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region RefrigeradorInfo

	/// <summary>
	/// Represents the business entity with the information of the catalog Refrigeradores.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class RefrigeradorInfo : CatalogInfo
	{
		#region Constructors

		/// <summary>
		/// The strings start empty, but FechaCompra is left at DateTime's default, 1 Jan 0001, not
		/// the 1900 value that PiezaInfo uses. Puertas, NumeroParrillas and the ids start at 0.
		/// </summary>
		public RefrigeradorInfo()
		{
			Capacidad = string.Empty;
            LogoEtiqueta = string.Empty;
            ModeloBalastro = string.Empty;
            CompresorSerie = string.Empty;
            CompresorCapacidad = string.Empty;
            MicroSerie = string.Empty;

            // Equipo is created empty so its members can be read without a null check. Its setter
            // is internal.
            Equipo = new EquipoInfo();
		}

		#endregion

		#region Properties
        
        /// <summary>
		/// Obtiene y establece el ID del Equipo del Refrigerador 
		/// </summary>
		public int IdEquipo { get; set; }

		/// <summary>
		/// Obtiene y establece la Capacidad del Refrigerador 
		/// </summary>
		public string Capacidad { get; set; }

		/// <summary>
		/// Obtiene y establece el Logo-Etiqueta del Refrigerador 
		/// </summary>
		public string LogoEtiqueta { get; set; }

		/// <summary>
		/// Obtiene y establece la cantidad de Puertas del Refrigerador 
		/// </summary>
		public int Puertas { get; set; }

		/// <summary>
		/// Obtiene y establece el Modelo de Balastro del Refrigerador 
		/// </summary>
		public string ModeloBalastro { get; set; }

		/// <summary>
		/// Obtiene y establece la Fecha de Compra del Refrigerador 
		/// </summary>
		public DateTime FechaCompra { get; set; }

		/// <summary>
		/// Obtiene y establece la Serie del Compresor del Refrigerador 
		/// </summary>
		public string CompresorSerie { get; set; }

		/// <summary>
		/// Obtiene y establece la Capacidad del Compresor del Refrigerador 
		/// </summary>
		public string CompresorCapacidad { get; set; }

		/// <summary>
		/// Obtiene y establece la Serie de la Microficha del Refrigerador 
		/// </summary>
		public string MicroSerie { get; set; }

		/// <summary>
		/// Obtiene y establece el Numero de Parrillas del Refrigerador 
		/// </summary>
		public int NumeroParrillas { get; set; }
				
		/// <summary>
		/// Obtiene y establece el ID de la Cuenta del Refrigerador 
		/// </summary>
		public int IdCuenta { get; set; }

        /// <summary>
        /// JsonProperty lets Newtonsoft.Json fill this property through its internal setter during
        /// deserialization.
        /// </summary>
        [JsonProperty]
        public EquipoInfo Equipo { get; internal set;}
		#endregion
	}
	#endregion
}

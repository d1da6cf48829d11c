using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
	#region VehiculoLlantaItem
	
	/// <summary>
	/// The constructor sets every member explicitly: ids to 0 and strings to empty, so a new row
	/// has no nulls.
	/// </summary>
	public class VehiculoLlantaItem : TrackableItem
	{
		#region "Constructor"
		
		public VehiculoLlantaItem()
		{
            this.IdLlanta = 0;
            this.Nombre = string.Empty;
            this.Modelo = string.Empty;
            this.NumEconomico = string.Empty;
            this.NumSerie = string.Empty;
            this.IdLlantaPosicion = 0;
            this.Posicion = string.Empty;
		}
		#endregion
		
		#region "Property"
		
		/// <summary>
		/// Id de la llanta
		/// </summary>
		public int IdLlanta { get; set; }
		
        /// <summary>
        /// Nombre de la llanta
        /// </summary>
		public string Nombre { get; set; }
		
        /// <summary>
        /// Modelo de la llanta
        /// </summary>
		public string Modelo { get; set; }
		
        /// <summary>
        /// Numero Economico de la llanta
        /// </summary>
		public string NumEconomico { get; set; }

        /// <summary>
        /// Numero de serie de la llanta
        /// </summary>
        public string NumSerie { get; set; }

        /// <summary>
        /// Id de la posicion de la llanta
        /// </summary>
		public int IdLlantaPosicion { get; set; }

        /// <summary>
        /// Nombre de la posicion de la llanta
        /// </summary>
		public string Posicion { get; set; }

        #endregion
		
	}
	#endregion
}

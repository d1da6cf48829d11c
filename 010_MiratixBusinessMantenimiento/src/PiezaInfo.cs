using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
	#region PiezaInfo

	/// <summary>
	/// Represents the business entity with the information of the catalog Piezas.
	/// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class PiezaInfo : CatalogInfo
	{
		#region Constructors
		
        /// <summary>
        /// Every date starts at 1 Jan 1900 rather than DateTime.MinValue. Code that tests for an
        /// unset purchase, placement, review or retirement date must compare against this value.
        /// </summary>
        public PiezaInfo()
        {
            IdRefaccion = 0;
            IdEquipo = 0;
            IdArticuloStock = 0;
            FechaCompra = new DateTime(1900, 1, 1, 00, 00, 00);
            FechaColocacion = new DateTime(1900, 1, 1, 00, 00, 00);
            IdEquipoOrigen = 0;
            Instalada = false;
            FechaUltimaRevision = new DateTime(1900, 1, 1, 00, 00, 00);
            Baja = false;
            FechaBaja = new DateTime(1900, 1, 1, 00, 00, 00);
            IdCausaBaja = 0;

            // Equipo and Refaccion are created empty so callers can read their members without
            // null checks. Their setters are internal, so only this assembly can replace them.
            Equipo = new EquipoInfo();
            Refaccion = new RefaccionInfo();
        }

		#endregion

		#region Properties
        
		/// <summary>
		/// Obtiene y establece el ID del Eqipo de la Pieza 
		/// </summary>
		public int IdEquipo { get; set; }
		
        /// <summary>
		/// Obtiene y establece el ID de la Refaccion de la Pieza 
		/// </summary>
		public int IdRefaccion { get; set; }

        /// <summary>
		/// Obtiene y establece el ID del Articulo de la Pieza 
		/// </summary>
		public int IdArticuloStock { get; set; }

        /// <summary>
		/// Obtiene y establece la Fecha de Compra de la Pieza 
		/// </summary>
		public DateTime FechaCompra { get; set; }

        /// <summary>
		/// Obtiene y establece la Fecha de Colocacion de la Pieza 
		/// </summary>
		public DateTime FechaColocacion { get; set; }

        /// <summary>
		/// Obtiene y establece el ID del Equipo de Origen de la Pieza 
		/// </summary>
		public int IdEquipoOrigen { get; set; }

        /// <summary>
		/// Obtiene y establece si la Pieza es instalada
		/// </summary>
		public bool Instalada { get; set; }

        /// <summary>
		/// Obtiene y establece la Fecha de la ultima revision de la Pieza 
		/// </summary>
		public DateTime FechaUltimaRevision { get; set; }

        /// <summary>
		/// Obtiene y establece la Baja de la Pieza
		/// </summary>
		public bool Baja { get; set; }

        /// <summary>
		/// Obtiene y establece la Fecha de la baja de la Pieza 
		/// </summary>
		public DateTime FechaBaja { get; set; }

        /// <summary>
		/// Obtiene y establece el ID de la Causa de la Baja de la Pieza 
		/// </summary>
		public int IdCausaBaja { get; set; }

        /// <summary>
        /// JsonProperty lets Newtonsoft.Json fill this property through its internal setter when
        /// deserializing.
        /// </summary>
        [JsonProperty]
        public EquipoInfo Equipo { get; internal set; }

        [JsonProperty]
        public RefaccionInfo Refaccion {get; internal set;}

		#endregion

        
    }
	#endregion
}

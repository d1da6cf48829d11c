using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    /// <summary>
    /// Entidad paquete
    /// </summary>
    [Serializable()]
    public class PaqueteInfo : CatalogInfo
    {
        /// <summary>
        /// Propiedad Nombre
        /// </summary>
        public string Nombre{ get; set; }



        /// <summary>
        /// Propiedad IdArticuloStock
        /// </summary>
        public int IdArticuloStock{ get; set; }

        /// <summary>
        /// Propiedad IdCuenta
        /// </summary>
        public int IdCuenta { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public PaqueteInfo()
        {
            // Nombre starts empty instead of null; string comparisons against string.Empty rely on
            // that.
            this.Nombre = string.Empty;
            this.IdArticuloStock = 0;
            this.IdCuenta = 0;
        }



    }
}

using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Información de un Metodo de Pago.
    /// </summary>
    public class MetodoPagoInfo : CatalogInfo
    {
        public MetodoPagoInfo()
        {
            // Starts empty so that a new record fails the required-name check until a name is set.
            Nombre = string.Empty;
        }

        /// <summary>
        /// Nombre del Metodo Pago.
        /// </summary>
        public string Nombre { get; set; }
        public int IdCuenta { get; set; }

    }
}

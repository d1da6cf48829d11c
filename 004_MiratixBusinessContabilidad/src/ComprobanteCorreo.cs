/*
 * Trackable item that names its comprobante type three ways: by numeric id, by display name and by
 * a string id. The constructor empties the name and the address but leaves ComprobanteTipoID null.
 */
namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Correo asociado a un tipo de comprobante
    /// </summary>
    public class ComprobanteCorreo : Miratix.Kernel.Business.TrackableItem
    {
        public int IdComprobanteTipo { get; set; }
        public string ComprobanteTipo { get; set; }
        public string Correo { get; set; }
        public string ComprobanteTipoID { get; set; }

        public ComprobanteCorreo()
        {
            ComprobanteTipo = string.Empty;
            Correo = string.Empty;
        }
    }
}

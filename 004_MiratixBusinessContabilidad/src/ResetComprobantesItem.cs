/*
 * Settable data holder pairing a comprobante id string with integer idJob and idComprobanteDestino
 * values.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class ResetComprobantesItem
    {
        public string idComprobante { get; set; }

        public int idJob { get; set; }

        public int idComprobanteDestino { get; set; }
    }
}

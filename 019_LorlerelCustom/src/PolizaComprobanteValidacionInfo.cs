/*
 * Record of one validation outcome for a voucher, keyed by policy id, policy date, UUID and
 * origin. It holds the same code, description and result strings as ValidationResultInfo, all
 * starting empty.
 */
using System;

namespace Lorlerel.Custom
{
    public class PolizaComprobanteValidacionInfo
    {
        public string IdPolizaTit { get; set; }
        public DateTime FechaPoliza { get; set; }
        public string UUID { get; set; }
        public string Origen { get; set; }
        public string CodigoValidacion { get; set; }
        public string DescripcionValidacion { get; set; }
        public string ValidacionResultado { get; set; }
        public PolizaComprobanteValidacionInfo()
        {
            IdPolizaTit = string.Empty;
            UUID = string.Empty;
            Origen = string.Empty;
            CodigoValidacion = string.Empty;
            DescripcionValidacion = string.Empty;
            ValidacionResultado = string.Empty;
        }
    }
}

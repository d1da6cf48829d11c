/*
 * Tax assignment extended with the id of the sales zone it applies to.
 */
using Miratix.Business.Contabilidad;

namespace Miratix.Business.Ventas
{
    public class ImpuestoAsignacionZonaInfo : ImpuestoAsignacionInfo
    {
        public ImpuestoAsignacionZonaInfo() { }
        public int IdZonaVenta { get; set; }

    }
}

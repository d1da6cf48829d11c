/*
 * Tax summary entry: tax id, its ImpuestoInfo, amount and application type. The constructor makes
 * Impuesto non-null.
 */
using System;

namespace Miratix.Business.Contabilidad
{
    public class ImpuestoResumenInfo
    {
        public Int32 IdImpuesto { get; set; }
        public ImpuestoInfo Impuesto { get; set; }
        public decimal Importe { get; set; }
        public String TipoAplicacion { get; set; }

        public ImpuestoResumenInfo()
        {
            Impuesto = new ImpuestoInfo();
        }
    }
}

/*
 * Tax assignment record: a tax id and its ImpuestoInfo, base, rate or quota, calculation type,
 * calculation order and application type.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    public class ImpuestoAsignacionInfo : TrackableItem
    {
        public Int32 IdImpuesto { get; set; }

        [JsonProperty]
        public ImpuestoInfo Impuesto { get; set; }
        public decimal Base { get; set; }
        public decimal TasaOCuota { get; set; }
        public String TipoCalculo { get; set; }
        public Int32 OrdenCalculo { get; set; }
        public String TipoAplicacion { get; set; }

        public ImpuestoAsignacionInfo()
        {
            // Creates the nested tax object up front, so Impuesto is non-null on new instances
            // until something replaces it.
            Impuesto = new ImpuestoInfo();
        }
        
    }
}

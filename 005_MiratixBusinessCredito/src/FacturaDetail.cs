/*
 * Adds to the base detail the receivable it refers to, both as an id that JSON can fill through
 * the internal setter and as a full CuentaPorCobrarInfo object.
 */
using System.ComponentModel.DataAnnotations;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using Entity = Miratix.Kernel.Business.EntityAttribute;
using Details = Miratix.Kernel.Business.DetailsAttribute;

namespace Miratix.Business.Credito
{
    public class FacturaDetail : DocumentDetail
    {
        [JsonProperty]
        public string IdCuentaPorCobrarTit {get;internal set;}
        public CuentaPorCobrarInfo CuentaPorCobrar {get;internal set;}

        public FacturaDetail(): base()
        {
        }
    } 
}

/*
 * Describes an invoice document over FacturaDetail lines, together with the fiscal voucher and
 * debtor it belongs to, and a flat FacturaItem row for lists. Serialization is opt-in, so only
 * members marked JsonProperty travel in JSON.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using Entity = Miratix.Kernel.Business.EntityAttribute;
using Details = Miratix.Kernel.Business.DetailsAttribute;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// With OptIn, IdEmpresa, Referencia and FechaReferencia have no JsonProperty, so Json.NET
    /// neither writes nor reads them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FacturaInfo: DocumentInfo<FacturaDetail> 
    {
        [JsonProperty]
        public int IdDeudor {get;internal set;}
        public int IdEmpresa {get;set;}
        [JsonProperty]
        public string IdCorte {get;internal set;}
        public string Referencia {get;set;}
        public DateTime FechaReferencia {get;set;}
        [JsonProperty]
        public ComprobanteFiscalInfo ComprobanteFiscal {get;internal set;}
        [JsonProperty]
        public DeudorInfo Deudor {get;internal set;}
        public FacturaInfo() : base()
        {
            // The nested objects start as empty instances instead of null, and FechaReferencia
            // uses 1901-01-01 as its unset date.
            ComprobanteFiscal = new ComprobanteFiscalInfo();
            Deudor = new DeudorInfo();
            IdCorte = string.Empty;
            Referencia = string.Empty;
            FechaReferencia = new DateTime(1901,1,1);
        }
    }

    public class FacturaItem {
        public string Id { get;set;}
        public string IdFactura { get;set; }
        public string IdComprobante {get;set;}
        public string Serie {get;set;}
        public string Folio {get;set;}
        public string Nombre {get;set;}
        public string UUID {get;set;}
        
        public FacturaItem()
        {
        }
    }
}

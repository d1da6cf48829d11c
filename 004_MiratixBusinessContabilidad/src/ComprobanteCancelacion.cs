/*
 * Data holders for a cancellation document and its detail lines, built on the kernel DocumentInfo
 * and DocumentDetail bases. The constructors set the IdComprobante and IdDocumento strings empty
 * so they start non-null; dates, flags, UUID and QrString keep their defaults. With OptOut,
 * Json.NET serializes every public member of the document unless it is explicitly ignored.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{

    [System.Serializable]
    [Newtonsoft.Json.JsonObject(memberSerialization: Newtonsoft.Json.MemberSerialization.OptOut)]
    public partial class ComprobanteCancelacionInfo : DocumentInfo<ComprobanteCancelacionDetail>
    {
        public string IdComprobante { get; set; }
        public System.DateTime FechaComprobante { get; set; }
        public string IdDocumento { get; set; }
        public System.DateTime FechaDocumento { get; set; }
        public bool RequiereAceptacion { get; set; }

        public ComprobanteCancelacionInfo() : base()
        {
            this.IdComprobante = string.Empty;
            this.IdDocumento = string.Empty;
        }
    }

    [System.Serializable]
    public partial class ComprobanteCancelacionDetail : DocumentDetail
    {
        public string IdComprobante { get; set; }
        public System.DateTime FechaComprobante { get; set; }
        public string UUID { get; set; }
        public string QrString { get; set; }

        public ComprobanteCancelacionDetail() : base()
        {
            this.IdComprobante = string.Empty;
        }
    }
}

/*
 * Plain settable properties identifying a comprobante: Id, Nombre, Serie, a numeric Folio, and the
 * RFCEmisor and RFCReceptor strings.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class ComprobanteFiscalItem
    {
        public string Id { get; set; }

        public string Nombre { get; set; }

        public string Serie { get; set; }

        public long Folio { get; set; }

        public string RFCEmisor { get; set; }

        public string RFCReceptor { get; set; }
    }
}

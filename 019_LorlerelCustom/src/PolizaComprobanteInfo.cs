/*
 * Carries one voucher through import: policy key, serie and folio, UUID, source names, type, and
 * its validity, import and error state. Comprobante holds the value returned by GetComprobante,
 * which the single-UUID import reads as an XML file path. FechaPoliza and HoraImportado are not
 * set here, so they start at DateTime.MinValue.
 */
using System;

namespace Lorlerel.Custom
{
    public class PolizaComprobanteInfo
    {
        public string IdPolizaTit { get; set; }
        public DateTime FechaPoliza { get; set; }
        public string Serie { get; set; }
        public long Folio { get; set; }
        public string UUID { get; set; }
        public string Origen { get; set; }
        public string ComprobanteOrigen { get; set; }
        public string Tipo { get; set; }
        public bool Valido { get; set; }
        public bool Importado { get; set; }
        public DateTime HoraImportado { get; set; }
        public string Error { get; set; }

        public string Comprobante { get; set; }
        public PolizaComprobanteInfo()
        {
            IdPolizaTit = string.Empty;
            Serie = string.Empty;
            UUID = string.Empty;
            Origen = string.Empty;
            ComprobanteOrigen = string.Empty;
            Tipo = string.Empty;
            Error = string.Empty;

            Comprobante = string.Empty;
        }
    }
}

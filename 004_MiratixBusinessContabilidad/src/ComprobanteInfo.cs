using System;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Folio is an int here, while the delivery job joins Serie and Folio as text.
    /// </summary>
    public class ComprobanteInfo
    {
        public DateTime FechaFactura { get; set; }
        public string Serie { get; set; }
        public int Folio { get; set; }
        public DateTime HoraFactura { get; set; }
        public Guid UUID { get; set; }
        public string RFCEmisor { get; set; }
        public string RFCReceptor { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Descuento { get; set; }
        public decimal Total { get; set; }
        public decimal Version { get; set; }
        public string Comprobante { get; set; }
        public bool Cancelado { get; set; }

    }
}

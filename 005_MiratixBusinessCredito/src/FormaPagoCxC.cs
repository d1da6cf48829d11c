/*
 * Public-field record of one receivable tied to a payment line: id, date, series, folio, total,
 * balance and Importe.
 */
namespace Miratix.Business.Credito
{
    public class FormaPagoCxC
    {
        public string IdCuentaPorCobrarTit;
        public System.DateTime FechaCuentaPorCobrar;
        public string Serie;
        public int FolioFactura;
        public decimal Total;
        public decimal Saldo;
        public decimal Importe;
    }
}

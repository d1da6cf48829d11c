/*
 * Defines string codes for document types: one set names invoice, credit note and debit note, the
 * other uses two-letter codes.
 */
namespace Miratix.Business.Contabilidad.AMECE
{
    public class TipoDocumentoAMECE
    {
        public const string INVOICE = "INVOICE";
        public const string CREDIT_NOTE = "CREDIT_NOTE";
        public const string DEBIT_NOTE = "DEBIT_NOTE";
    }

    public class TipoDocumentoTiendaExtra
    {
        public const string FACTURA = "FA";
        public const string NOTA_CREDITO = "NE";
        public const string NOTA_CARGO = "CO";
    }
}

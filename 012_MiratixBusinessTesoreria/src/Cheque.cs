/*
 * A plain data holder of nineteen string properties with no logic, describing one cheque and the
 * accounting lines printed with it. Every value, including amounts, dates and totals, is stored as
 * text. Any number or date formatting therefore has to happen before assignment, and any
 * arithmetic needs parsing after reading.
 */
namespace Miratix.Business.Tesoreria
{
    using Miratix.Business.Translator;
    using Miratix.Data;
    using static Miratix.Kernel.Server;
    using Miratix.Kernel.Business;
    using Newtonsoft.Json;

    public class Cheque
    {
        public string IdPago { get; set; }
        public string Beneficiario { get; set; }
        public string Monto { get; set; }
        public string MontoLetra { get; set; }
        public string FechaLetra { get; set; }
        public string FolioCheque { get; set; }
        public string LeyendaText { get; set; }
        public string FolioPoliza { get; set; }
        public string Cuenta { get; set; }
        public string SubCuenta { get; set; }
        public string SubSubCuenta { get; set; }
        public string ConceptoCuenta { get; set; }
        public string Segmento { get; set; }
        public string Cargo { get; set; }
        public string Abono { get; set; }
        public string Concepto { get; set; }
        public string TotalCargo { get; set; }
        public string TotalAbono { get; set; }
        public string Impresion { get; set; }
        
    }
}

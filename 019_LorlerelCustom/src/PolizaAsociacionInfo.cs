/*
 * Record of one policy association, keyed by company GUID and reference, with an import flag and
 * error text. Fecha defaults to today's local date at midnight.
 */
using System;

namespace Lorlerel.Custom
{
    public class PolizaAsociacionInfo
    {
        public int IdPolizaAsociacion { get; set; }
        public DateTime Fecha { get; set; }
        public string GuidEmpresa { get; set; }
        public string Referencia { get; set; }
        public bool Importada { get; set; }
        public string Error { get; set; }
        public PolizaAsociacionInfo()
        {
            Fecha = DateTime.Now.Date;
            GuidEmpresa = string.Empty;
            Referencia = string.Empty;
            Error = string.Empty;
        }
    }
}

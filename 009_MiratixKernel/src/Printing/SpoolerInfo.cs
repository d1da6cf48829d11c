/*
 * Plain data holder with five auto-properties: Referencia and its FechaReferencia, IdFormato,
 * Observaciones and Contenido; it contains no logic.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Kernel.Printing
{
    public class SpoolerInfo
    {
        public string Referencia { get; set; }
        public DateTime FechaReferencia { get; set; }
        public int IdFormato { get; set; }
        public string Observaciones { get; set; }
        public string Contenido { get; set; }
    }
}

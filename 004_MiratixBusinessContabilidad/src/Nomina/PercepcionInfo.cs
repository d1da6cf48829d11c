/*
 * Models one payroll earning, with its taxed and exempt amounts kept apart, and the overtime
 * detail nested under it as a list of entries, each with days, hour type, hours and amount paid.
 */
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad.Nomina
{
    /// <summary>
    /// HorasExtras se crea vacía, así que el detalle de horas extra (percepción 019) se agrega sin revisar nulos.
    /// </summary>
    public class PercepcionInfo
    {
        public PercepcionInfo() { HorasExtras = new HoraExtraCollection(); }

        public string TipoPercepcion { get; set; }
        public string Clave { get; set; }
        public string Concepto { get; set; }
        /// <summary>
        /// Taxed and exempt amounts are stored separately; nothing here sums them into a total.
        /// </summary>
        public decimal ImporteGravado { get; set; }
        public decimal ImporteExento { get; set; }
        public HoraExtraCollection HorasExtras { get; set; }
    }

    public class HoraExtraCollection
    {
        public List<HorasExtraInfo> HorasExtra { get; set; }
        /// <summary>
        /// The list starts empty rather than null, so entries can be added without a check.
        /// </summary>
        public HoraExtraCollection() { HorasExtra = new List<HorasExtraInfo>(); }
    }

    public class HorasExtraInfo
    {
        public int Dias { get; set; }
        public string TipoHoras { get; set; }
        public int HorasExtra { get; set; }
        public decimal ImportePagado { get; set; }
    }
}

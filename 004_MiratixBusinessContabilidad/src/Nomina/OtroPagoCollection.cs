using System.Linq;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad.Nomina
{
    /// <summary>
    /// TotalOtrosPagos se calcula de la lista en cada lectura.
    /// </summary>
    public class OtroPagoCollection
    {
        public List<OtroPagoInfo> OtrosPagos { get; set; }
        public OtroPagoCollection() { OtrosPagos = new List<OtroPagoInfo>(); }
        public decimal TotalOtrosPagos { get { return OtrosPagos.Sum(o => o.Importe); } }
    }

    /// <summary>
    /// SubsidioAlEmpleo (tipo 002) y CompensacionSaldosAFavor (tipo 004) quedan nulos hasta que se asignan.
    /// </summary>
    public class OtroPagoInfo
    {
        public string TipoOtroPago { get; set; }
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public decimal Importe { get; set; }
        public SubsidioAlEmpleoInfo SubsidioAlEmpleo { get; set; }
        public CompensacionSaldosAFavorInfo CompensacionSaldosAFavor { get; set; }
    }

    public class CompensacionSaldosAFavorInfo
    {
        public decimal SaldoAFavor { get; set; }
        public int Anio { get; set; }
        public decimal RemanenteSalFav { get; set; }
    }
}

using System.Linq;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad.Nomina
{
    /// <summary>
    /// Los totales se calculan de la lista en cada lectura, como en PercepcionCollection: el ISR retenido
    /// (tipo de deducción 002) es TotalImpuestosRetenidos y el resto TotalOtrasDeducciones.
    /// </summary>
    public class DeduccionCollection
    {
        public List<DeduccionInfo> Deducciones { get; set; }
        public DeduccionCollection() { Deducciones = new List<DeduccionInfo>(); }
        public decimal TotalImpuestosRetenidos { get { return Deducciones.Where(d => d.TipoDeduccion == "002").Sum(d => d.Importe); } }
        public decimal TotalOtrasDeducciones { get { return Deducciones.Where(d => d.TipoDeduccion != "002").Sum(d => d.Importe); } }
        public decimal TotalDeducciones { get { return TotalImpuestosRetenidos + TotalOtrasDeducciones; } }
    }

    public class DeduccionInfo
    {
        public string TipoDeduccion { get; set; }
        public string Clave { get; set; }
        public string Concepto { get; set; }
        public decimal Importe { get; set; }
    }
}

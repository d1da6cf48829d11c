/*
 * Plain data holder for one row of customer and tax totals. It has no constructor logic, so its
 * strings start null and its decimals start at zero, unlike the catalog classes that set their
 * strings to empty.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class IEPSPreview
    {
        public IEPSPreview()
        {
        }

        public string CondicionesPago { get; set; }
        
        public string RFC { get; set; }

        public string RazonSocial { get; set; }

        public string Estado { get; set; }

        public string CodigoEstado { get; set; }

        public decimal SubTotal { get; set; }
        
        public decimal IVA { get; set; }

        public decimal IEPS { get; set; }

        public decimal IVA_IEPS { get; set; }

        public decimal Litros { get; set; }
    }
}

/*
 * Plain data holder for one decimal SubsidioCausado amount.
 */
namespace Miratix.Business.Contabilidad.Nomina
{
    public class SubsidioAlEmpleoInfo
    {
        public decimal SubsidioCausado { get; set; }
    }
}

/*
 * Declares PolizaIngresos, a class with nothing beyond a parameterless constructor.
 */
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class PolizaIngresos
    {
        public PolizaIngresos()
        {
        }
    }
}

/*
 * Declares Concepto, an internal class holding nothing but an empty constructor.
 */
namespace Miratix.Business.Contabilidad
{
    class Concepto
    {
        public Concepto() { }
    }
}

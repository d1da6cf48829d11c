/*
 * Declares an internal class with nothing but an empty parameterless constructor.
 */
namespace Miratix.Business.Contabilidad.Catalogos
{
    using Miratix.Data;
    using Miratix.Utils;

    class CentroBeneficio
    {
        public CentroBeneficio()
            : base()
        {
        }
    }
}

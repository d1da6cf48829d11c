/*
 * An internal class with an empty constructor and no fields, properties or other methods.
 */
namespace Miratix.Business.Contabilidad.Catalogos
{
    using Miratix.Data;
    using Miratix.Utils;

    class Indicador
    {
        public Indicador()
            : base()
        {
        }
    }
}

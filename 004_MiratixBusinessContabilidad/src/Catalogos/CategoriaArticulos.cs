/*
 * Declares an internal class whose only member is an empty constructor calling object's.
 */
namespace Miratix.Business.Contabilidad.Catalogos
{
    using Miratix.Data;
    using Miratix.Utils;

    class CategoriaArticulos
    {
        public CategoriaArticulos()
            : base()
        {
        }
    }
}

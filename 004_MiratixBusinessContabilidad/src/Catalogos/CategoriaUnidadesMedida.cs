/*
 * An internal class whose only member is an empty parameterless constructor, so instances carry no
 * state.
 */
namespace Miratix.Business.Contabilidad.Catalogos
{
    using Miratix.Data;
    using Miratix.Utils;

    class CategoriaUnidadesMedida
    {
        public CategoriaUnidadesMedida()
            : base()
        {
        }
    }
}

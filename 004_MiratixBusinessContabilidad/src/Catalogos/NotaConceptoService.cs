/*
 * A public class with only an empty constructor, so creating it has no side effects.
 */
namespace Miratix.Business.Contabilidad.Catalogos
{
    using Miratix.Utils;
    using Miratix.Data;

    public class NotaConceptoService
    {
        public NotaConceptoService()
            : base()
        {

        }
    }
}

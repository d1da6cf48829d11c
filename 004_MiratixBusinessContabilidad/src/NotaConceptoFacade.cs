/*
 * Catalog facade for NotaConceptoInfo, adding nothing beyond the base behaviour.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class NotaConceptoFacade: CatalogFacade<NotaConceptoInfo, NotaConceptoService>
    {
        public NotaConceptoFacade():base(new NotaConceptoService())
        {}
    }
}

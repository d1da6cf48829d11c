/*
 * Exposes concept-hierarchy operations through HierarchyFacade, wrapping a ConceptoService that
 * has no session.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class ConceptoFacade : HierarchyFacade<ConceptoInfo, ConceptoService>
    {
        public ConceptoFacade() : base(new ConceptoService()) { }
    }
}

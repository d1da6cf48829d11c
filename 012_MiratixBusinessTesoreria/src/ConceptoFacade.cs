/*
 * Gives callers Concepto catalog operations by binding CatalogFacade to ConceptoInfo and
 * ConceptoService, adding nothing.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    public class ConceptoFacade : CatalogFacade<ConceptoInfo, ConceptoService>
    {
        public ConceptoFacade()
            : base(new ConceptoService())
        {
        }
    }
}

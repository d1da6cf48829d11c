/*
 * Catalog facade for ConceptosFichasInfo records, inheriting every operation from CatalogFacade
 * over a ConceptosFichasService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class ConceptosFichasFacade : CatalogFacade<ConceptosFichasInfo, ConceptosFichasService>{
        #region "Constructors"
        public ConceptosFichasFacade() : base(new ConceptosFichasService()) { }
        #endregion
    }
}

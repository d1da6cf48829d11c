/*
 * Catalog facade for query parameters that relies only on the catalog operations it inherits.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Analytic
{
    public class ParameterFacade : CatalogFacade<ParameterInfo, ParameterService>
    {
        public ParameterFacade() : base(new ParameterService()) { }
    }
}

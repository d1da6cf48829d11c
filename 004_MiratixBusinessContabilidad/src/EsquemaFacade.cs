/*
 * Catalog facade for EsquemaInfo, adding nothing beyond the base behaviour.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class EsquemaFacade:CatalogFacade<EsquemaInfo, EsquemaService>
    {
        public EsquemaFacade():base(new EsquemaService())
        {}
    }
}

/*
 * Exposes cost-center catalog operations through CatalogFacade, wrapping a CentroCostoService that
 * has no session, connection or transaction.
 */
using System.ServiceModel;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Utils;

namespace Miratix.Business.Contabilidad
{
    public class CentroCostoFacade : CatalogFacade<CentroCostoInfo, CentroCostoService>
    {
        public CentroCostoFacade()
            : base(new CentroCostoService())
        { }
    }
}

/*
 * Exposes profit-center catalog operations through CatalogFacade, built around a
 * CentroBeneficioService created with no session, connection or transaction.
 */
using System.ServiceModel;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Utils;

namespace Miratix.Business.Contabilidad
{
    public class CentroBeneficioFacade : CatalogFacade<CentroBeneficioInfo, CentroBeneficioService>
    {
        public CentroBeneficioFacade()
            : base(new CentroBeneficioService())
        { }
    }
}

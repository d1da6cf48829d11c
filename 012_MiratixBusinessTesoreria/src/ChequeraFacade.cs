/*
 * Gives callers Chequera catalog operations by binding CatalogFacade to ChequeraInfo and
 * ChequeraService, adding nothing.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Tesoreria
{
    public class ChequeraFacade : CatalogFacade<ChequeraInfo, ChequeraService>
    {
        public ChequeraFacade()
            : base(new ChequeraService())
        {
        }
    }
}

/*
 * Gives callers Beneficiario catalog operations by binding CatalogFacade to BeneficiarioInfo and
 * BeneficiarioService, and adds no members of its own.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Newtonsoft.Json;



namespace Miratix.Business.Tesoreria
{
    public class BeneficiarioFacade : CatalogFacade<BeneficiarioInfo, BeneficiarioService>
    {
        public BeneficiarioFacade()
            : base(new BeneficiarioService())
        {
        }
    }
}

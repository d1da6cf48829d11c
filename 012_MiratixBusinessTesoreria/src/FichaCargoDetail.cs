/*
 * Detail line type for FichaCargo documents that adds nothing to DocumentDetail.
 */
namespace Miratix.Business.Tesoreria
{
    using Miratix.Kernel.Business;

    

    public class FichaCargoDetail : DocumentDetail
    {
        public FichaCargoDetail()
        {
        }
    }
}

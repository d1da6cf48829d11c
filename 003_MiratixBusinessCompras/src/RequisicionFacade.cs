/*
 * Exposes requisition documents only through the inherited generic facade, built on a new
 * RequisicionService.
 */
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Compras
{
    public class RequisicionFacade : DocumentFacade<RequisicionInfo, RequisicionDetail, RequisicionService>
    {
        public RequisicionFacade() : base(new RequisicionService())
        {
        }
    }
}

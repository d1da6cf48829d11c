/*
 * Binds the generic document facade to service requisitions, starting from a
 * RequisicionServicioService built without session or connection.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
	public class RequisicionServicioFacade: DocumentFacade<RequisicionServicioInfo, RequisicionServicioDetail, RequisicionServicioService>
	{
        public RequisicionServicioFacade(): base(new RequisicionServicioService()) {}
	}
}

using Miratix.Business.Compras;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Utils.Helpers;

namespace Miratix.Business.Mantenimiento
{
	/// <summary>
	/// Facade for service requisitions. Applying one creates a work order in the service.
	/// </summary>
	public class RequisicionServicioFacade: DocumentFacade<RequisicionServicioInfo, RequisicionServicioDetail, RequisicionServicioService>
	{
        public RequisicionServicioFacade(): base(new RequisicionServicioService()) {}
	}
}

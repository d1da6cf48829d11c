/*
 * Binds the generic document facade to service orders, starting from a session-less
 * OrdenServicioService.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
	public class OrdenServicioFacade: DocumentFacade<OrdenServicioInfo, OrdenServicioDetail, OrdenServicioService>
	{
        public OrdenServicioFacade(): base(new OrdenServicioService()) {}
	}
}

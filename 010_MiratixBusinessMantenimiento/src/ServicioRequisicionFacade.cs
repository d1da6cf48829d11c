/*
 * Binds the generic document facade to ServicioRequisicion documents, starting from a service
 * built without session or connection.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
	public class ServicioRequisicionFacade: DocumentFacade<ServicioRequisicionInfo, ServicioRequisicionDetail, ServicioRequisicionService>
	{
        public ServicioRequisicionFacade(): base(new ServicioRequisicionService()) {}
	}
}

/*
 * Facade for GrupoRequisicionesService documents, adding nothing to DocumentFacade's inherited
 * behaviour.
 */
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Compras
{
	public class GrupoRequisicionesFacade: DocumentFacade<GrupoRequisicionesInfo, GrupoRequisicionesDetail, GrupoRequisicionesService>
	{
		public GrupoRequisicionesFacade() : base(new GrupoRequisicionesService()) {}
	}
}

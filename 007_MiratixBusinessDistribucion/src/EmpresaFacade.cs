/*
 * Catalog facade for EmpresaInfo over EmpresaService, offering only inherited operations.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
	public class EmpresaFacade : CatalogFacade<EmpresaInfo, EmpresaService>
	{
		#region Constructors

		public EmpresaFacade() : base(new EmpresaService()) { }

		#endregion
	}
}

/*
 * Exposes the inherited catalog actions for sellers under api/ventas/vendedores, backed by a
 * VendedorFacade.
 */
using Miratix.Business.Ventas;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;
using Miratix.Web.Controllers.Kernel;

using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Ventas
{
    [Route("api/ventas/vendedores")]
    public class VendedoresController : CatalogController<VendedorFacade, VendedorService, VendedorInfo>
    {
        public VendedoresController() : base(new VendedorFacade()) { }
    }
}

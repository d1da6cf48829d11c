using Miratix.Business.Credito;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Credito
{

    /// <summary>
    /// Controlador para la entidad de Sucursales.
    /// </summary>
    [Route("api/credito/sucursales")]
    public class SucursalesController
        : CatalogController<SucursalFacade, SucursalService, SucursalInfo>
    {
        #region Constructors

        /// <summary>
        /// Constructor del controlador.
        /// </summary>
        public SucursalesController()
            : base(new SucursalFacade())
        { }

        #endregion

    }
}

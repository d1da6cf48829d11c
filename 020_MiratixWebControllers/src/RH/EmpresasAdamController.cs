/*
 * Serves the api/rh/empresas-adam catalog. The inherited catalog endpoints run on the
 * EmpresaAdamFacade built in the constructor, and LoadEmpresasCbo adds a per-branch list read
 * through a separate facade instance.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/empresas-adam")]
    public class EmpresasAdamController : CatalogController<EmpresaAdamFacade, EmpresaAdamService, EmpresaAdamInfo>
    {
        public EmpresasAdamController()
            : base(new EmpresaAdamFacade())
        {

        }

        [HttpGet]
        [Route("load-cbo")]
        public DataTable LoadEmpresasCbo(int idSucursal)
        {
            DataTable data = null;

            try
            {
                // A fresh facade is used instead of the inherited one; if it throws, data stays
                // null and that null becomes the response.
                var facade = new EmpresaAdamFacade();
                data = facade.LoadEmpresasCbo(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException("Error al cargar las empresas", ex);
            }

            return data;
        }
    }
}

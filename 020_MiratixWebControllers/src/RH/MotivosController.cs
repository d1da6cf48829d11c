/*
 * Serves motive records at api/rh/motivos with the inherited catalog actions plus a per-branch
 * combo list built from the facade's DataTable.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/motivos")]
    public class MotivosController : CatalogController<MotivoFacade, MotivoService, MotivoInfo>
    {
        public MotivosController() 
            : base(new MotivoFacade())
        {
        }

        [HttpGet]
        [Route("load-cbo")]
        public DataTable LoadCbo(int idSucursal)
        {
            try
            {
                // Unlike FirmwaresController, this calls the Facade set in the constructor instead
                // of creating a new one.
                return this.Facade.LoadCbo(SessionID, idSucursal);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}

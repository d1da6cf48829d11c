/*
 * Exposes firmware records at api/rh/firmwares through the inherited catalog actions plus a
 * load-cbo list for a branch, which returns the facade's DataTable, or null after HandleException.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/firmwares")]
    public class FirmwaresController : CatalogController<FirmwareFacade, FirmwareService, FirmwareInfo>
    {
        public FirmwaresController() 
            : base(new FirmwareFacade())
        {
        }

        [HttpGet]
        [Route("load-cbo")]
        public DataTable LoadList(int idBranch)
        {
            try
            {
                // The constructor's facade is replaced with a new FirmwareFacade before the list
                // call.
                this.Facade = new FirmwareFacade();
                return Facade.LoadList(SessionID, idBranch);
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}

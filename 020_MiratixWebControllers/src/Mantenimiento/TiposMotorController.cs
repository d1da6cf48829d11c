/*
 * Exposes a catalog controller under api/mantenimiento/tiposmotor bound to TipoMotorFacade, adding
 * one load-list endpoint that returns the facade's list for the current session as a DataTable.
 */
using System;
using System.Data;
using Miratix.Business.Mantenimiento;
using Microsoft.AspNetCore.Mvc;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Mantenimiento 
{
    [Route("api/mantenimiento/tiposmotor")]
    public class TiposMotorController : CatalogController<TipoMotorFacade, TipoMotorService, TipoMotorInfo>
    {
        public TiposMotorController()
            : base(new TipoMotorFacade())
        {
            
        }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int arg)
        {
            // The caller receives this empty table if the facade call fails and HandleException
            // returns.
            DataTable dt = new DataTable();
            try
            {
                var fcd = new TipoMotorFacade();
                dt = fcd.LoadList(SessionID);
            }
            catch(Exception ex)
            {
                HandleException("Mensaje de error", ex);
            }

            return dt;
        }
    }
}

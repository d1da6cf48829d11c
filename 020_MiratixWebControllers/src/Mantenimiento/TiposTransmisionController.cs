/*
 * Exposes a catalog controller under api/mantenimiento/tipostransmision bound to
 * TipoTransmisionFacade. It adds a load-list endpoint that forwards the idEmpresa query value with
 * the session to TipoTransmisionFacade.LoadList and returns the resulting DataTable.
 */
using System;
using System.Data;
using Miratix.Business.Mantenimiento;
using Microsoft.AspNetCore.Mvc;
using Miratix.Web.Controllers.Kernel;

namespace Miratix.Web.Controllers.Mantenimiento 
{
    [Route("api/mantenimiento/tipostransmision")]
    public class TiposTransmisionController : CatalogController<TipoTransmisionFacade, TipoTransmisionService, TipoTransmisionInfo>
    {
        public TiposTransmisionController()
            : base(new TipoTransmisionFacade())
        {
            
        }

        [HttpGet]
        [Route("load-list")]
        public DataTable LoadList(int idEmpresa)
        {
            DataTable dt = new DataTable();
            try
            {
                var fcd = new TipoTransmisionFacade();
                // Unlike the motor and order type lists, this list is filtered by the idEmpresa
                // supplied by the caller.
                dt = fcd.LoadList(SessionID, idEmpresa);
            }
            catch (Exception ex)
            {
                HandleException("Error al obtener tipos de transmision", ex);
            }

            return dt;
        }
    }
}

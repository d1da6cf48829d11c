/*
 * Adds two device actions to the DispositivoNixtla catalog: one records a position report for a
 * device and employee, the other reads positions back as a DataTable. Each builds a local
 * DispositivoNixtlaFacade and passes the controller's SessionID.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Data;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/dispositivos-nixtla")]
    public class DispositivosNixtlaController : CatalogController<DispositivoNixtlaFacade, DispositivoNixtlaService, DispositivoNixtlaInfo>
    {
        public DispositivosNixtlaController() : base(new DispositivoNixtlaFacade())
        {
        }

        /// <summary>
        /// The whole report comes from the query string: fecha and hora arrive as two separate
        /// DateTime values and lat/lng as decimal, and all are passed to the facade unchanged.
        /// </summary>
        [HttpPost]
        [Route("update-transaction")]
        public bool UpdateTransaccion(string imei,string codEmpleado,DateTime fecha,DateTime hora, decimal lat, decimal lng)
        {
            try
            {
                DispositivoNixtlaFacade dFacade = new DispositivoNixtlaFacade();
                dFacade.UpdateTransaccion(SessionID,imei,codEmpleado,fecha,hora,lat,lng);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the positions for device imei and employee codEmpleado, or null after a handled
        /// failure.
        /// </summary>
        [HttpGet]
        [Route("load-posiciones")]
        public DataTable  LoadPosiciones(Guid sessionID, string imei, string codEmpleado)
        {
            try
            {
                DispositivoNixtlaFacade dFacade = new DispositivoNixtlaFacade();
              return  dFacade.LoadPosiciones(SessionID, imei, codEmpleado);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }
    }

}

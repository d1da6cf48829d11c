/*
 * Returns, for a collection date and a connection name, the list of receipts to print. It calls
 * the ComprobantesToPrint facade with the caller's session.
 */
using Miratix.Business.Distribucion;
using Miratix.Web.Controllers.Kernel;
using FensaLin.Custom.Distribucion;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;


namespace Miratix.Web.Controllers.Distribucion
{
    [Route("api/custom/zalteza/distribucion/comprobantesToPrint")]
    public class ComprobantesToPrintController : BaseController
    {
        [HttpGet("comprobantes-listar")]
        public List<comprobantePrint> ComprobantesList(DateTime fechaCobro, string conexion)
        {
            // The list starts as null and stays null if the facade throws, so a failed lookup
            // reaches the client as a null body.
            List<comprobantePrint> finalList = null;
            try
            {
                ComprobantesToPrint facade = new ComprobantesToPrint();
                finalList = facade.ComprobantesList(SessionID, fechaCobro, conexion);
            }
            catch (Exception ex)
            {
                base.HandleException("Error al obtener listado de comprobantes", ex);
            }
            return finalList;
        }
    }
}

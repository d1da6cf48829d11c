/*
 * Adds to the inherited ClaseNomina catalog actions a read and a save of RangoVacacionalItem
 * ranges, each forwarding to ClaseNominaFacade with the controller's SessionID. A handled failure
 * yields null for the read and false for the save.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.RH
{
    [Route("api/rh/clases-nominas")]
    public class ClasesNominasController : CatalogController<ClaseNominaFacade, ClaseNominaService, ClaseNominaInfo>
    {
        public ClasesNominasController() : base(new ClaseNominaFacade())
        {
        }

        /// <summary>
        /// Reads through the Facade already held, whereas the save below assigns a new
        /// ClaseNominaFacade first.
        /// </summary>
        [HttpGet]
        [Route("get-rangos-vacacionales")]
        public List<RangoVacacionalItem> GetRangosVacacionales(int IdClaseNomina)
        {
            try
            {
                return Facade.GetRangosVacacionales(SessionID, IdClaseNomina);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return null;
        }

        /// <summary>
        /// The posted ranges go to the facade in a single call with no separate IdClaseNomina
        /// argument.
        /// </summary>
        [HttpPost]
        [Route("save-rangos-vacacionales")]
        public bool SaveRangosVacacionales([FromBody] List<RangoVacacionalItem> Rangos)
        {
            try
            {
                Facade = new ClaseNominaFacade();
                Facade.SaveRangosVacacionales(SessionID, Rangos);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            return false;
        }

    }
}

/*
 * Extends the generic document controller for payrolls at api/rh/nominas with two actions on a
 * payroll id, which call EnqueueCalcular and EnqueueTimbrar. Each action replaces the inherited
 * Facade with a new NominaFacade and returns true once the facade call returns without throwing,
 * and false after HandleException. The response carries no payroll data.
 */
using Miratix.Business.RH;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using System;

namespace Miratix.Web.Controllers.RH
{
    [Microsoft.AspNetCore.Mvc.RouteAttribute("api/rh/nominas")]
    public class NominasController : DocumentController<NominaInfo, NominaDetail, NominaService, NominaFacade>
    {
        public NominasController() 
            : base(new NominaFacade())
        {
        }

        [HttpPost]
        [Route("calcular-nomina")]
        public bool CalcularNomina(string idNomina)
        {
            try
            {
                this.Facade = new NominaFacade();

                // Only the payroll id and the session are passed; the bool result reports that
                // this call returned, not any calculated figures.
                Facade.EnqueueCalcular(SessionID, idNomina);

                return true;
            }
            catch(Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }


        [HttpPost]
        [Route("timbrar-nomina")]
        public bool TimbrarNomina(string idNomina)
        {
            try
            {
                this.Facade = new NominaFacade();

                // Same pattern as CalcularNomina, but EnqueueTimbrar is called on a fresh facade.
                Facade.EnqueueTimbrar(SessionID, idNomina);

                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }
    }
}

/*
 * Serves the control catalog under api/kernel/bpm/controles through the inherited
 * CatalogController actions, plus one lookup that lists the controls usable with a given data type
 * id.
 */
using System;
using Miratix.Kernel.BPM;
using Miratix.Web.Controllers;
using Microsoft.AspNetCore.Mvc;

namespace Miratix.Web.Controllers.Kernel.BPM
{
    [Route("api/kernel/bpm/controles")]
    public class ControlesController : CatalogController<ControlFacade, ControlService, ControlInfo>
    {
        public ControlesController() : base(new ControlFacade()) { }

        [HttpGet]
        [Route("controles-tipo-dato")]
        public System.Collections.Generic.List<ControlItem> LoadListByTipoDato(int idTipoDato)
        {
            try
            {
                var items = Facade.LoadListByTipoDato(SessionID, idTipoDato);
                return items;
            }
            catch (Exception ex)
            {
                // Failures are reported with a fixed Spanish message plus the exception, and the
                // action then answers null.
                HandleException("Error al cargar la lista de controles asignables al tipo de dato.",ex);
                return null;
            }
        }
    }


}

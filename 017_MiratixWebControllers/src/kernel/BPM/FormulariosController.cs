/*
 * Manages BPM forms and their controls under api/kernel/bpm/formularios, always working through
 * the base Facade copied into a local. Read actions return controls, a form list for a document
 * version, map icons, or the form rendered as HTML or JSON text. Save actions take raw JSON from
 * the body, have the facade turn it into FormControl objects under the session, then save those
 * and return what the facade reports as saved. Every action passes an exception to HandleException
 * and returns null.
 */
using System;
using Miratix.Kernel.BPM;
using Miratix.Utils;
using Microsoft.AspNetCore.Mvc;
using Miratix.Kernel;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Microsoft.Net.Http.Headers;

namespace Miratix.Web.Controllers.Kernel.BPM
{
    [Route("api/kernel/bpm/formularios")]
    public class FormulariosController : CatalogController<FormularioFacade, FormularioService, FormularioInfo>
    {
        public FormulariosController()
               : base(new FormularioFacade())
        {
        }
        [HttpGet, Route("form-controls")]
        public List<FormControl> LoadFormControls(int idFormulario)
        {
            try
            {
                var facade = Facade;
                return facade.LoadControls(SessionID, idFormulario);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet, Route("form-control")]
        public FormControl LoadControl(int id)
        {
            try
            {
                var facade = Facade;
                return facade.LoadControl(SessionID, id);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpPost, Route("save-controls")]
        public List<FormControl> SaveControls(int idFormulario, [FromBody] JArray jsonControls)
        {
            try
            {
                var facade = Facade;
                // Deserialization is a facade step that runs with the session, not model binding,
                // so the facade decides the JSON shape of each control. The whole array is
                // converted before anything is saved.
                var formControls =  facade.DeserializeFormControls(SessionID,jsonControls);
                // Returns the facade's list rather than the posted array.
                return facade.SaveControls(SessionID, idFormulario, formControls); ;
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpPost, Route("save-control")]
        public FormControl SaveControl(int idFormulario, [FromBody] JObject control)
        {
            try
            {
                var facade = Facade;
                // Uses the same two-step flow as save-controls, for a single JObject control.
                var formControl = facade.DeserializeFormControl(SessionID, control);
                return facade.SaveControl(SessionID, idFormulario, formControl); ;
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet, Route("document-forms")]
        public List<FormularioItem> LoadList(int idDocumento, int version)
        {
            try
            {
                var facade = Facade;
                // A form list is scoped to both a document id and its version number.
                return facade.LoadList(SessionID, idDocumento, version);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet, Route("html")]
        public string LoadHtmlUI(int idFormulario)
        {
            try
            {
                var facade = Facade;
                // Returns the form rendered by the facade as one HTML string.
                return facade.LoadHtmlUI(SessionID, idFormulario);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet, Route("json")]
        public string LoadHtmlJson(int idFormulario)
        {
            try
            {
                var facade = Facade;
                // Returns LoadJsonUI's text, the JSON counterpart of the html action.
                return facade.LoadJsonUI(SessionID, idFormulario);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
        [HttpGet, Route("map-icons")]
        public List<MapIcon> LoadMapIcons()
        {
            try
            {
                var facade = Facade;
                // Needs only the session; no form id is involved.
                return facade.LoadMapIcons(SessionID);
            }
            catch (Exception e)
            {
                HandleException(e);
                return null;
            }
        }
    }

    
}

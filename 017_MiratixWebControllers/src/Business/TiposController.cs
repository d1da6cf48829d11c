/*
 * Serves the document-type catalog under api/business/document-type, with extra actions for a
 * type's workflow, its workflow history, origin lookup and the full type list. SaveWorkflow builds
 * WorkflowStep objects from posted JSON the same way WorkflowController does, but keyed by type id
 * and without step or options shapes. All actions use the inherited Facade with the caller's
 * SessionID, and errors are rethrown through HandleException.
 */
using Miratix.Kernel.Business;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Web.Controllers.Business
{
    [Microsoft.AspNetCore.Mvc.Route("api/business/document-type")]
    public class TiposController : CatalogController<DocumentTypeFacade, DocumentTypeService, DocumentTypeInfo>
    {
        /// <summary>
        /// Passes a new DocumentTypeFacade to the CatalogController base, which supplies the Facade
        /// used below.
        /// </summary>
        public TiposController() : base(new DocumentTypeFacade()) { }
        /// <summary>
        /// Builds the whole list before the single facade call, so a malformed step or option stops
        /// the save before anything is passed on. Step data comes from typed deserialization; only
        /// the link vertices are copied from the raw JSON as text.
        /// </summary>
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("save-workflow")]
        public bool SaveWorkflow(int idTipoDocumento, [FromBody] JArray workflow)
        {
            try
            {
                List<WorkflowStep> workflowSteps = new List<WorkflowStep>();
                foreach (JToken s in workflow)
                {
                    JObject step = JObject.Parse(s.ToString());
                    WorkflowStep workflowStep = JsonConvert.DeserializeObject<WorkflowStep>(s.ToString());
                    if (step["Link"] != null && step["Link"].ToString() != string.Empty)
                    {
                        if (step["Link"]["vertices"] != null && step["Link"]["vertices"].ToString() != string.Empty)
                            workflowStep.LinkVertices = step["Link"]["vertices"].ToString();
                    }
                    // options must be present on every step: if it is missing, ToString on null
                    // throws. An empty array yields no options.
                    JArray options = JArray.Parse(step["options"].ToString());
                    List<WorkflowOption> workflowOptions = new List<WorkflowOption>();
                    foreach (JToken o in options)
                    {
                        WorkflowOption op = JsonConvert.DeserializeObject<WorkflowOption>(o.ToString());
                        JObject option = JObject.Parse(o.ToString());
                        if (option["Link"] != null && option["Link"].ToString() != string.Empty)
                        {
                            // The vertices are taken only when both Link and its vertices are
                            // present and not empty; otherwise LinkVertices keeps whatever
                            // deserialization set.
                            if(option["Link"]["vertices"] != null && option["Link"]["vertices"].ToString() != string.Empty)
                                op.LinkVertices = option["Link"]["vertices"].ToString();                           
                        }
                        workflowOptions.Add(op);
                    }
                    workflowStep.Options = workflowOptions;
                    workflowSteps.Add(workflowStep);
                }
                Facade.SaveWorkflow(SessionID, idTipoDocumento, workflowSteps);
                return true;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return false;
            }
        }
        /// <summary>
        /// The document id is taken as a string here and passed unchanged to the facade.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("workflow-history")]
        public List<WorkflowHistory> LoadWorkflowHistory(string idDocumento)
        {
            try
            {
                List<WorkflowHistory> list = Facade.LoadWorkflowHistory(SessionID, idDocumento);
                return list;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }

        /// <summary>
        /// Resolves an origin id from a type code and an origin tag; the 0 in the catch is never
        /// returned, because HandleException throws.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("origen-id")]
        public int getOrigenId(string codigoTipo, string tagOrigen)
        {
            try
            {
                int miOrigen = Facade.OrigenId(SessionID, codigoTipo, tagOrigen);
                return miOrigen;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return 0;
            }
        }

        /// <summary>
        /// Returns all document types as a DataTable.
        /// </summary>
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-list")]// Traer todos los tipos de documento
        public DataTable LoadList()
        {
            try
            {
                DataTable lstResults = Facade.LoadList(SessionID);
                return lstResults;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
    }
}

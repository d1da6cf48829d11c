/*
 * Reads and writes the workflow, the list of steps and their options, for one document version
 * under api/kernel/bpm/workflow. LoadWorkflow returns the steps from a new WorkflowFacade.
 * SaveWorkflow deserializes each posted step, then sets its shapes and link vertices from the raw
 * JSON and rebuilds its options list. It hands the whole list to the facade in a single call, and
 * any exception goes to HandleException.
 */
using Miratix.Kernel.BPM;
using Miratix.Web.Controllers.Kernel;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Miratix.Web.Controllers.BPM
{
    [Microsoft.AspNetCore.Mvc.Route("api/kernel/bpm/workflow")]
    public class WorkflowController : BaseController
    {
        [HttpGet]
        [Microsoft.AspNetCore.Mvc.Route("load-workflow")]
        public List<WorkflowStep> LoadWorkflow(int idDocumento, int version)
        {
            try
            {
                WorkflowFacade facade = new WorkflowFacade();
                List<WorkflowStep> steps = facade.LoadWorkflow(SessionID, idDocumento, version);
                return steps;
            }
            catch (Exception ex)
            {
                HandleException(ex);
                return null;
            }
        }
        [HttpPost]
        [Microsoft.AspNetCore.Mvc.Route("save-workflow")]
        public bool SaveWorkflow(int idDocumento, int version, [FromBody] JArray workflow)
        {
            try
            {
                WorkflowFacade facade = new WorkflowFacade();
                List<WorkflowStep> lstWorkflow = new List<WorkflowStep>();
                foreach (JToken stepItem in workflow)
                {
                    // Each element is parsed again as a JObject so that fields can be read by name
                    // next to the typed deserialization.
                    JObject jObj = JObject.Parse(stepItem.ToString());
                    WorkflowStep step = JsonConvert.DeserializeObject<WorkflowStep>(stepItem.ToString());
                    // stepShape is required; if it is missing, the null token's ToString throws
                    // and the save fails.
                    step.StepShape = WorkflowShape.Create(jObj["stepShape"].ToString());
                    // optionsShape is optional and is skipped when it is absent or its text is
                    // empty.
                    if (jObj["optionsShape"] != null && jObj["optionsShape"].ToString() != string.Empty)
                        step.OptionsShape = WorkflowShape.Create(jObj["optionsShape"].ToString());
                    if (jObj["Link"] != null && jObj["Link"].ToString() != string.Empty)
                    {
                        // Stores the raw JSON text of Link.vertices, not a parsed list.
                        if (jObj["Link"]["vertices"] != null && jObj["Link"]["vertices"].ToString() != string.Empty)
                            step.LinkVertices = jObj["Link"]["vertices"].ToString();
                    }
                    // options is required; an empty array gives the step an empty list.
                    JArray options = JArray.Parse(jObj["options"].ToString());
                    List<WorkflowOption> lstOptions = new List<WorkflowOption>();
                    foreach (JToken optionItem in options)
                    {
                        WorkflowOption option = JsonConvert.DeserializeObject<WorkflowOption>(optionItem.ToString());
                        JObject jObjOption = JObject.Parse(optionItem.ToString());
                        if (jObjOption["Link"] != null && jObjOption["Link"].ToString() != string.Empty)
                        {
                            if (jObjOption["Link"]["vertices"] != null && jObjOption["Link"]["vertices"].ToString() != string.Empty)
                                option.LinkVertices = jObjOption["Link"]["vertices"].ToString();
                        }
                        lstOptions.Add(option);
                    }
                    step.Options = lstOptions;
                    lstWorkflow.Add(step);
                }
                facade.SaveWorkflow(SessionID, idDocumento, version, lstWorkflow);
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

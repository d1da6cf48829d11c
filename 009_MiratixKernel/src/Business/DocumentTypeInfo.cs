/*
 * Describes a document type: its name, the assembly and class that implement it, an optional
 * custom assembly and class, and an editor URL. It also carries the workflow graph (start step,
 * start shape, steps) and its activities.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using Miratix.Kernel.Custom;

namespace Miratix.Kernel.Business
{
    public class DocumentTypeInfo : CatalogInfo
    {
        public string Nombre { get; set; }
        public int IdEnsamblado { get; set; }
        public string DocumentClass { get; set; }
        public int IdEnsambladoCustom { get; set; }
        public string CustomClass { get; set; }
        public string UrlEditor { get; set; }

        /// <summary>
        /// JsonProperty lets Json.NET fill this internal setter during deserialization.
        /// </summary>
        [JsonProperty]
        public WorkflowStep StartStep { get; internal set; }

        [JsonProperty]
        public WorkflowShape StartShape { get; internal set; }

        [JsonProperty]
        public List<WorkflowStep> WorkflowSteps { get; internal set; }

        [JsonProperty]
        public List<Activity> Activities { get; internal set; }

        [JsonProperty]
        public EnsambladoInfo Ensamblado { get; internal set; }

        [JsonProperty]
        public EnsambladoInfo EnsambladoCustom { get; internal set; }

        /// <summary>
        /// Strings start empty, and the lists and both assembly records start as empty objects, so
        /// callers can add to or read them without null checks. StartStep and StartShape are left
        /// null.
        /// </summary>
        public DocumentTypeInfo() 
        {
            this.Nombre = String.Empty;
            this.DocumentClass = String.Empty;
            this.CustomClass = String.Empty;
            this.UrlEditor = String.Empty;

            this.WorkflowSteps = new List<WorkflowStep>();
            this.Activities = new List<Activity>();

            this.Ensamblado = new EnsambladoInfo();
            this.EnsambladoCustom = new EnsambladoInfo();
        }
    }
}

/*
 * Holds one workflow step: its labels, order, form id, flags for start, end and offline use, the
 * link to the next step, and the diagram shapes for the step and its options. The constructor
 * gives an empty options list, empty texts and "[]" for LinkVertices, so these start non-null.
 * NextStep and both shapes start null.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;
namespace Miratix.Kernel.BPM
{
    public class WorkflowStep : TrackableItem
    {
        public int IdWorkflowStep { get; set; }
        public string Tag { get; set; }
        public string ActionText { get; set; }
        public string StatusText { get; set; }
        public bool Optional { get; set; }
        public int Order { get; set; }
        public string Icon { get; set; }
        public int IdFormulario { get; set; }
        public decimal Duracion { get; set; }
        public bool Offline { get; set; }
        public bool IsStart { get; set; }
        public bool IsEnd { get; set; }
        public WorkflowStep NextStep { get; set; }
        public string LinkVertices { get; set; }
        public bool HasOptions { get; set; }
        public WorkflowShape StepShape { get; set; }
        public WorkflowShape OptionsShape { get; set; }
        public List<WorkflowOption> Options { get; set; }
        public WorkflowStep()
        {
            Options = new List<WorkflowOption>();
            Tag = string.Empty;
            ActionText = string.Empty;
            StatusText = string.Empty;
            Icon = string.Empty;
            LinkVertices = "[]";
        }

    }
}

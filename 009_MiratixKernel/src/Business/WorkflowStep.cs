/*
 * Describes one workflow step: its texts and icon, a duration, a start flag, a link to the next
 * step, a step shape and an options shape for drawing, and lists of options, activities, users and
 * groups.
 */
using System.Collections.Generic;

namespace Miratix.Kernel.Business
{
    public class WorkflowStep : TrackableItem
    {
        public int IdWorkflowStep { get; set; }
        public string Tag { get; set; }
        public string ActionText { get; set; }
        public string StatusText { get; set; }
        public string Icon { get; set; }
        public decimal Duracion { get; set; }
        public bool IsStart { get; set; }
        /// <summary>
        /// Holds a reference to another step object, so steps can be linked into a chain.
        /// </summary>
        public WorkflowStep NextStep { get; set; }
        public string LinkVertices { get; set; }
        public bool HasOptions { get; set; }
        public bool AccessControl { get; set; }

        public WorkflowShape StepShape { get; set; }
        public WorkflowShape OptionsShape { get; set; }
        public List<WorkflowOption> Options { get; set; }
        public List<Activity> Activities { get; set; }

        public List<AccessUser> Users { get; set; }
        public List<AccessGroup> Groups { get; set; }

        public WorkflowStep()
            : base()
        {
            // Every list starts empty, so items can be added without null checks. StepShape,
            // OptionsShape and NextStep stay null.
            this.Options = new List<WorkflowOption>();
            this.Activities = new List<Activity>();
            this.Users = new List<AccessUser>();
            this.Groups = new List<AccessGroup>();

            this.Tag = string.Empty;
            this.ActionText = string.Empty;
            this.StatusText = string.Empty;
            this.Icon = string.Empty;
            // LinkVertices starts as the two-character text [] rather than an empty string, unlike
            // the other text fields.
            this.LinkVertices = "[]";
        }
    }
}

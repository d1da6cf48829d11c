/*
 * One outgoing choice from a workflow step: its tag, display text, link vertices and the step it
 * leads to.
 */
using System;

namespace Miratix.Kernel.Business
{
    public class WorkflowOption
    {
        public string Tag { get; set; }
        public string Text { get; set; }
        public string LinkVertices { get; set; }
        public WorkflowStep NextStep { get; set; }

        public WorkflowOption() 
        {
            this.Tag = String.Empty;
            this.Text = String.Empty;
            // Defaults to the empty array text "[]" rather than an empty string.
            this.LinkVertices = "[]";
        }
    }
}

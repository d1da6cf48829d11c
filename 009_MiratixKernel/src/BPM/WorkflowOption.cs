/*
 * Holds one branch of a workflow step: its tag, its label, the diagram link points (text
 * defaulting to "[]") and the step it leads to.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
   public class WorkflowOption
   {
      public string Tag { get; set; }
      public string Text { get; set; }
      public string LinkVertices { get; set; }
      public WorkflowStep NextStep { get; set; }

      public WorkflowOption()
      {
         Tag = string.Empty;
         Text = string.Empty;
         LinkVertices = "[]";
      }
   }
}

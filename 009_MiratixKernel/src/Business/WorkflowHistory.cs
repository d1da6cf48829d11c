/*
 * One entry of a document's workflow history: the step reached, when it started and ended, and the
 * user involved, each by id and by name.
 */
using System;

namespace Miratix.Kernel.Business
{
    public class WorkflowHistory
    {
        public int ID { get; set; }
        public DateTimeOffset Fecha { get; set; }
        public int IdWorkflowStep { get; set; }
        public string WorkflowStep { get; set; }
        public DateTimeOffset StartStep { get; set; }
        public DateTimeOffset EndStep { get; set; }
        public int IdUsuario { get; set; }
        public string Usuario { get; set; }
    }
}

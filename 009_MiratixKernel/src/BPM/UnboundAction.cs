/*
 * A tracked action with its menu text, action tag and return type, all strings that start null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class UnboundAction : TrackableItem
    {
        public string MenuText { get; set; }

        public string ActionTag { get; set; }

        public string ReturnType { get; set; }
    }
}

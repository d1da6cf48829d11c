/*
 * A tracked placement of a control on a form: ids of its container, field, control kind and child
 * form, plus read-only flag, size, tab order, column index, format, and the loaded ControlInfo and
 * CampoInfo.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class FormControl : TrackableItem
    {
        public int IdContenedor { get; set; }
        public int IdCampo { get; set; }
        public int IdControl { get; set; }
        public bool ReadOnly { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int TabOrder { get; set; }
        public int IdChildForm { get; set; }
        public int ColIndex { get; set; }
        public string Formato { get; set; }
        public ControlInfo Control { get; set; }
        public CampoInfo Field { get; set; }
    }
}

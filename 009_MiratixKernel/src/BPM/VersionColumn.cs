/*
 * A tracked column with header text, field name, XML path and width; with no constructor, the
 * strings start null and the width starts at zero.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class VersionColumn : TrackableItem
    {
        public string HeaderText { get; set; }
        public string FieldName { get; set; }
        public string XmlPath { get; set; }
        public int Width { get; set; }
    }
}

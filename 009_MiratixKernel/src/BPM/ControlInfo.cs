/*
 * Catalog entry for a kind of control, with a name, a tag and an icon; the constructor sets all
 * three to empty strings, so none is null on a new instance.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class ControlInfo : CatalogInfo
    {
        public ControlInfo() : base()
        {
            Nombre = string.Empty;
            Tag = string.Empty;
            Icon = string.Empty;
        }

        public string Nombre { get; set; }
        public string Tag { get; set; }
        public string Icon { get; set; }
    }
}

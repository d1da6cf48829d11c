/*
 * A tracked column of an entity dataset, giving its name, its XML path and its data type id.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class DatasetCampo : TrackableItem
    {
        public string Nombre { get; set; }
        public string XmlPath { get; set; }
        public int IdTipoDato { get; set; }
    }
}

/*
 * A tracked filter of an entity dataset, tying a parameter name to an XML path and a data type id.
 */
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
    public class DatasetFiltro : TrackableItem
    {
        public string XmlPath { get; set; }
        public string Parametro { get; set; }
        public int IdTipoDato { get; set; }
    }
}

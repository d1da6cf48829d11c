/*
 * A map control that names its location, title and legend fields both by id and as CampoInfo. It
 * also has a fixed IconIndex and an IconIndexField, which has no matching id property.
 */
namespace Miratix.Kernel.BPM
{
    public class MultiPointMap : FormControl
    {
        public int IdLocationField { get; set; }
        public int IdTitleField { get; set; }
        public int IdLegendField { get; set; }
        public int IconIndex { get; set; }
        public CampoInfo LocationField { get; set; }
        public CampoInfo TitleField { get; set; }
        public CampoInfo LegendField { get; set; }
        public CampoInfo IconIndexField { get; set; }
    }
}

/*
 * A form control that names an image field, a legend field and a title field, each both by id and
 * as a CampoInfo that starts null.
 */
namespace Miratix.Kernel.BPM
{
    public class CarouselControl : FormControl
    {
        public int IdImageField { get; set; }
        public int IdLegendField { get; set; }
        public int IdTitleField { get; set; }
        public CampoInfo ImageField { get; set; }
        public CampoInfo LegendField { get; set; }
        public CampoInfo TitleField { get; set; }
    }
}

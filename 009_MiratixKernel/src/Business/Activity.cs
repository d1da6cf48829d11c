/*
 * Plain data record for an activity: a tag, a description and an ordering number.
 */
namespace Miratix.Kernel.Business
{
    public class Activity : TrackableItem
    {
        public string Tag { get; set; }
        public string Descripcion { get; set; }
        public int Orden { get; set; }
    }
}

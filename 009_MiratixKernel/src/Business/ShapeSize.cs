/*
 * Holds an integer width and height for sizing a shape.
 */
namespace Miratix.Kernel.Business
{
    public class ShapeSize
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}

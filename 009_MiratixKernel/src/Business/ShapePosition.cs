/*
 * Holds an integer X and Y pair for placing a shape.
 */
namespace Miratix.Kernel.Business
{
    public class ShapePosition
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}

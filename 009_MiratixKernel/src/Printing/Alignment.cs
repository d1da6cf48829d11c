/*
 * Horizontal alignment choices for printed content: left, center or right.
 */
namespace Miratix.Kernel.Printing
{
    public enum Alignment {Left,Center,Right}
}

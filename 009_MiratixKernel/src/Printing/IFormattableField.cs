/*
 * Printing field that exposes a settable format string.
 */
namespace Miratix.Kernel.Printing
{
    public interface IFormattableField
    {
        string Format { get; set; }
    }
}

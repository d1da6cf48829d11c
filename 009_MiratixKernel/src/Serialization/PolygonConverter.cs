/*
 * Declares an empty class with no members or behavior.
 */
using System.Data.SqlTypes;
namespace Miratix.Kernel.Serialization
{
    public class PolygonConverter
    {

    }
}

/*
 * Declares an empty public class with no members in this namespace.
 */
namespace Miratix.Translator
{
    public class Class1
    {
    }
}

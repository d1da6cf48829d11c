/*
 * Kinds of reflected entity, numbered from one: assembly, class and field.
 */
namespace Miratix.Kernel.Reflection
{
    public enum TypeEntity { Assembly=1, Class=2,Field=3 }
}

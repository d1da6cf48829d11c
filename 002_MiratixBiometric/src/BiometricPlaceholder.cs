/*
 * Declares an empty public class with no members or behavior.
 */
namespace Miratix.Biometric
{
    public class BiometricPlaceholder
    {
    }
}

/*
 * Four string constants naming change states, each equal to its own name, so a comparison is a
 * plain string match.
 */
namespace Miratix.Kernel.BPM
{
    public class FieldState
    {
        public const string UNCHANGED = "UNCHANGED";
        public const string MODIFIED = "MODIFIED";
        public const string DELETED = "DELETED";
        public const string ADDED = "ADDED";
    }
}

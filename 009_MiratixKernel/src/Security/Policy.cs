/*
 * Single-letter codes for a policy's scope (user or global) and its type (logic or UI).
 */
using Miratix.Kernel.Business;
namespace Miratix.Kernel.Security
{
    public static class PolicyScope
    {
        public const string USER = "U";
        public const string GLOBAL = "G";
    }
    public static class PolicyType
    {
        public const string LOGIC = "L";
        public const string UI = "U";
    }
}

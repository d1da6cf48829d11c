/*
 * Defines a search-specific exception that derives from KernelException, so callers catching
 * KernelException also catch it, and it offers the standard four constructors.
 */
namespace Miratix.Kernel.Search
{
    [System.Serializable]
    internal class SearchException : KernelException
    {
        public SearchException()
        {
        }

        public SearchException(string message)
            : base(message)
        {
        }

        public SearchException(string message, System.Exception ex)
            : base(message, ex)
        {
        }

        /// <summary>
        /// Deserialization constructor; it hands stored state to the base class.
        /// </summary>
        public SearchException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}

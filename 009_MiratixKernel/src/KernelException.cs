/*
 * Exception type for kernel errors, with the standard constructors, including the serialization
 * one that a [Serializable] exception needs to be rebuilt on deserialization.
 */
using System;

namespace Miratix.Kernel
{
    [Serializable]
    public class KernelException : Exception
    {
        public KernelException()
        {
        }

        public KernelException(String message) : base(message)
        {
        }

        public KernelException(String message, Exception ex) : base(message, ex)
        {
        }

        public KernelException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}

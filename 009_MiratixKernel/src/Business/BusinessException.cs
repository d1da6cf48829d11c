using System;

namespace Miratix.Kernel.Business
{
    /// <summary>
    /// Error de una regla de negocio; la capa web lo contesta con un 400.
    /// </summary>
    [Serializable]
    public class BusinessException : Exception
    {
        public BusinessException()
        {
        }

        public BusinessException(String message) : base(message)
        {
        }

        public BusinessException(Exception ex) : base(ex.Message, ex)
        {
        }

        public BusinessException(String message, Exception ex) : base(message, ex)
        {
        }
    }
}

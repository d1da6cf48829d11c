using System;

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Error del motor de impresión (carga del informe o datos del informe)
    /// </summary>
    [Serializable]
    public class PrintingException : KernelException
    {
        public PrintingException(String message) : base(message)
        {
        }

        public PrintingException(String message, Exception ex) : base(message, ex)
        {
        }
    }
}

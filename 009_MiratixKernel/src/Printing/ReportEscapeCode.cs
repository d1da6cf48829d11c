namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Código de escape
    /// </summary>
    public class ReportEscapeCode : ReportObject
    {

        /// <summary>
        /// Código EscapeCode
        /// </summary>
        public string Code
        {
            // Comma-separated pieces of which only the first character of each is sent after ESC.
            get;
            set;
        }


    }
}

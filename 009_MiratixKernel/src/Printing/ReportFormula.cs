namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Define una fórmula  
    /// </summary>
    public class ReportFormula : ReportObject, IFormattableField
    {
        /// <summary>
        /// Expresión
        /// </summary>
        public string Expression
        {
            // Nothing in the load step ever creates this type.
            get;
            set;
        }


        /// <summary>
        /// Formato del campo
        /// </summary>
        public string Format
        {
            // Same format rules as fields.
            get;
            set;
        }

    }
}

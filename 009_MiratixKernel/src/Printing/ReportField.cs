namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Campo de datos
    /// </summary>
    public class ReportField : ReportObject, IFormattableField
    {

        /// <summary>
        /// Nombre del campo
        /// </summary>
        public string FieldName
        {
            // Must match a column name in the data table or printing throws.
            get;
            set;
        }

        /// <summary>
        /// Formato del campo
        /// </summary>
        public string Format
        {
            // A .NET format string used for numbers and dates; empty means the default text.
            get;
            set;
        }
    }
}

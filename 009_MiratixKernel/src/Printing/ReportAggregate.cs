namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Expresión de resumen
    /// </summary>
    public class ReportAggregate : ReportObject, IFormattableField
    {

        /// <summary>
        /// Expresión de función
        /// </summary>
        public string Expression
        {
            get;
            set;
        }

        /// <summary>
        /// Filtro para la expresión
        /// </summary>
        public string Filter
        {
            // Filter expression for Compute; empty means all rows.
            get;
            set;
        }

        /// <summary>
        /// Formato del campo
        /// </summary>
        public string Format
        {
            // Format applied to the decimal result.
            get;
            set;
        }


    }
}

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Etiqueta de texto
    /// </summary>
    public class ReportLabel : ReportObject
    {

        /// <summary>
        /// Texto de la etiqueta
        /// </summary>
        public string Text
        {
            // Printed as is, cut or padded to the object's length.
            get;
            set;
        }

    }
}

namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Códigos de escape para impresoras matriciales que utilizan ESC/P
    /// </summary>
    public sealed class EscapeCodes
    {

        /// <summary>
        /// Resetear al inicio
        /// </summary>
        public static string Reset
        {
            // ESC @ resets the printer; the header always sends it first so earlier settings do
            // not carry over.
            get { return "\x1B@"; }
        }

        /// <summary>
        /// Número de líneas
        /// </summary>
        public static string Lines
        {
            // ESC C needs a following argument byte that callers must append.
            get { return "\x001BC"; }

        }

        /// <summary>
        /// Espacio
        /// </summary>
        public static string Space
        {
            get { return "\x001B3"; }
        }

        /// <summary>
        /// Sexto de pulgada
        /// </summary>
        public static string Sexto
        {
            get { return "\x001B2"; }
        }

        /// <summary>
        /// Octavo de pulgada
        /// </summary>
        public static string Octavo
        {
            // Same sequence as CPI5 and LineSpace_1_8.
            get { return "\x001B0"; }
        }

        /// <summary>
        /// Tipo de letra de 5 caracteres por pulgada
        /// </summary>
        public static string CPI5
        {
            get { return "\x001B0"; }
        }

        /// <summary>
        /// Tipo de letra de 06 caracteres por pulgada
        /// </summary>
        public static char CPI06
        {
            // A char, not a string, unlike the other font codes; callers concatenate it with a
            // string so it still appends as text.
            get { return '\x0E'; }
        }

        /// <summary>
        /// Tipo de letra de 10 caracteres por pulgada
        /// </summary>
        public static string CPI10
        {
            get { return "\x1BP"; }
        }

        /// <summary>
        /// Tipo de letra de 12 caracteres por pulgada
        /// </summary>
        public static string CPI12
        {
            get { return "\x1BM"; }
        }

        /// <summary>
        /// Tipo de letra de 15 caracteres por pulgada
        /// </summary>
        public static string CPT15
        {
            get { return "\x1Bg"; }
        }

        /// <summary>
        /// Espaciado entre líneas, golpes de línea
        /// </summary>
        public static string LineSpacing
        {
            // ESC A takes a numeric argument appended by the caller.
            get { return "\x001BA"; }
        }

        /// <summary>
        /// Espaciado entre líneas, un octavo de pulgada
        /// </summary>
        public static string LineSpace_1_8
        {
            get { return "\x001B0"; }
        }

        /// <summary>
        /// Espaciado entre líneas, un sexto de pulgada
        /// </summary>
        public static string LineSpace_1_6
        {
            get { return "\x001B2"; }
        }

        /// <summary>
        /// Espaciado entre líneas, un tercio de pulgada
        /// </summary>
        public static string LineSpace_1_6especial
        {
            // Begins with a single control character before ESC C, so it also changes the
            // character pitch, not only the spacing.
            get { return "\x0F\x001BCX"; }
        }

        /// <summary>
        /// Golpe de línea
        /// </summary>
        public static char LineFeed
        {
            get { return '\n'; }
        }

        /// <summary>
        /// FormFeed
        /// </summary>
        public static char FormFeed
        {
            get { return '\f'; }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public EscapeCodes()
        {

        }
    }
}

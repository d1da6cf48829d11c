namespace Miratix.Kernel.Printing
{
    /// <summary>
    /// Sección de informe
    /// </summary>
    public class ReportSection
    {

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public ReportSection(string name)
        {
            // Objects are kept sorted by line then column.
            _Objects = new ReportObjectCollection();
            _Name = name;
            // Height 1 by default when the template leaves the section out.
            Height = 1;
        }

        /// <summary>
        /// Altura de la sección
        /// </summary>
        public int Height
        {
            get;
            set;
        }

        /// <summary>
        /// Objetos de reporte
        /// </summary>
        private ReportObjectCollection _Objects;
        /// <summary>
        /// Objetos de reporte
        /// </summary>
        public ReportObjectCollection Objects
        {
            get
            {
                return _Objects;
            }
        }

        /// <summary>
        /// Nombre de la sección
        /// </summary>
        private string _Name;
        /// <summary>
        /// Nombre de la sección
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
        }

        
    }
}

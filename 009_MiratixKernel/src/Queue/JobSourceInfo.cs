using System.Collections.Generic;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.Queue
{
    /// <summary>
    /// Representa los datos de un origen de trabajadores.
    /// </summary>
    public class JobSourceInfo : CatalogInfo
    {
        #region constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="JobSourceInfo"/>.
        /// </summary>
        public JobSourceInfo()
        {
            this.Nombre = string.Empty;
            this.Clase = string.Empty;
        }

        #endregion

        public string Nombre { get; set; }
        /// <summary>
        /// Together with Clase, identifies the type loaded to process jobs from this source.
        /// </summary>
        public int IdEnsamblado { get; set; }
        public string Clase { get; set; }
        /// <summary>
        /// Upper bound on retries for failed jobs of this source.
        /// </summary>
        public int MaxReintentos { get; set; }
    }

    /// <summary>
    /// Light catalog row for listings, separate from the full JobSourceInfo.
    /// </summary>
    public class JobSourceItem : ICatalogItem
    {
        // Summary:
        //     Obtiene o establece un valor que representa el índice del origen de trabajos
        //     en la BD.
        public int ID { get; set; }
        //
        // Summary:
        //     Obtiene o establece el código (clave) del origen de trabajos.
        public string Codigo { get; set; }
        //
        // Summary:
        //     Obtiene o establece el nombre del origen de trabajos.
        public string Nombre { get; set; }
        //
        // Summary:
        //     Obtiene un valor que indica si el origen de trabajos está activa.
        public bool Activo { get; set; }
        //
        // Summary:
        //     Obtiene el estatus de la información del origen de trabajos.
        public string Estatus { get; set; }
    }
}

using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Fachada de localizaciones.
    /// </summary>
    public class LocalizacionFacade : HierarchyFacade<LocalizacionInfo, LocalizacionService>
    {
        #region Constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="LocalizacionFacade"></see>.
        /// </summary>
        public LocalizacionFacade()
            : base(new LocalizacionService())
        {
        }

        #endregion
    }
}

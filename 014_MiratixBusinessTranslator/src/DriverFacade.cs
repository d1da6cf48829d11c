using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Translator
{
    /// <summary>Clase fachada para la gestión de drivers</summary>
    public class DriverFacade : CatalogFacade<DriverInfo, DriverService>
    {
        #region Constructores
        /// <summary>Constructor de la clase</summary>
        public DriverFacade() : base(new DriverService()) { }
        #endregion
    }
}

using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Provides the properties and methods for the EjercicioFacade class.
    /// </summary>
    public class EjercicioFacade : DocumentFacade<EjercicioInfo, EjercicioDetail, EjercicioService>
    {
        /// <summary>
        /// Initializes a new instance of the EjercicioFacade class.
        /// </summary>
        public EjercicioFacade() : base(new EjercicioService())
        { }
    }
}

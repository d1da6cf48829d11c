using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Provides the properties and methods for the FichaFacade class.
    /// </summary>
    public class FichaFacade : DocumentFacade<FichaInfo, FichaDetail, FichaService>
    {
        /// <summary>
        /// Initializes a new instance of the FichaFacade class.
        /// </summary>
        public FichaFacade():base(new FichaService())
        { }
    }
}

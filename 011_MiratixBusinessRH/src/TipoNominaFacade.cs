using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Defines a facade class that provides methods to access the <see cref="TipoNominaInfo"/> objects.
    /// </summary>
    public class TipoNominaFacade : CatalogFacade<TipoNominaInfo, TipoNominaService>
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TipoNominaFacade"/> class.
        /// </summary>
        public TipoNominaFacade() : base(new TipoNominaService()) { }
        #endregion
    }
}

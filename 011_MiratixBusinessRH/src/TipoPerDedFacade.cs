using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
	/// <summary>
	/// Defines a facade class that provides methods to access the <see cref="TipoPerDedInfo"/> objects.
	/// </summary>
	public class TipoPerDedFacade : CatalogFacade<TipoPerDedInfo, TipoPerDedService>
	{
        #region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="TipoPerDedFacade"/> class.
		/// </summary>
        public TipoPerDedFacade() : base(new TipoPerDedService()) { }
        #endregion
    }
}

/*
 * Catalog facade for incident records, with every operation inherited from CatalogFacade over an
 * IncidenciaService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class IncidenciaFacade : CatalogFacade<IncidenciaInfo, IncidenciaService>
    {
        #region "Constructors"
        public IncidenciaFacade()
            : base(new IncidenciaService())
        {

        }
        #endregion
    }
}

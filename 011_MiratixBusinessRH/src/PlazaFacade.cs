using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Fachada para el servicio de Plazas 
    /// </summary>
    public class PlazaFacade : CatalogFacade<PlazaInfo, PlazaService>
    {
        /// <summary>
        /// Starts from a service with an empty session.
        /// </summary>
        public PlazaFacade() : base(new PlazaService()) { }
    }
}

using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Fachada a operaciones de equipos de grupo
    /// </summary>
    public class GrupoEquiposFacade : CatalogFacade<GrupoEquiposInfo, GrupoEquiposService>
    {
        #region Constructors

        /// <summary>
        /// inicializa una nueva instancia de la clase grupo equipo FACADE
        /// </summary>
        public GrupoEquiposFacade()
            : base(new GrupoEquiposService())
        {
        }

        #endregion
    }
}

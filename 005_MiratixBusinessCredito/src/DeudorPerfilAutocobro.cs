/*
 * Trackable link between a debtor and an auto-charge profile, holding both the profile id and the
 * profile object.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Objeto DeudorPerfilAutocobro
    /// </summary>
    public class DeudorPerfilAutocobro : TrackableItem
    {
        public DeudorPerfilAutocobro() : base()
        {
            // Perfil is created empty so it is not null after construction. This class does not
            // keep IdPerfilAutoCobro in step with Perfil.
            Perfil = new PerfilAutoCobroTipoInfo();
        }

        #region Properties

        #region ID
        public int Id {  get; set; }
        #endregion

        #region IdPerfilAutoCobro
        public int IdPerfilAutoCobro { get; set; }
        #endregion

        #region Perfil
        public PerfilAutoCobroTipoInfo Perfil { get; set; }
        #endregion

        #endregion
    }
}

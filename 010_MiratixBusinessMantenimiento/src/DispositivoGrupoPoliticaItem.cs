/*
 * Links a device group to a policy by IdPolitica. Politica has a public setter here, so callers
 * can replace the default empty PoliticaInfo.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class DispositivoGrupoPoliticaItem : TrackableItem
    {
        #region Propiedades
        public int IdPolitica { get; set; }
        public PoliticaInfo Politica { get; set; }
        #endregion

        #region Constructor
        public DispositivoGrupoPoliticaItem()
        {
            Politica = new PoliticaInfo();
        }
        #endregion
    }
}

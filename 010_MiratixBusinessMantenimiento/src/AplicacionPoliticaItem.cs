/*
 * Links an application to a policy by IdPolitica. Politica starts as an empty PoliticaInfo, and
 * only code in this assembly can replace it.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class AplicacionPoliticaItem : TrackableItem
    {
        #region Propiedades
        public int IdPolitica { get; set; }
        public PoliticaInfo Politica { get; internal set; }
        #endregion

        #region Constructor
        public AplicacionPoliticaItem()
        {
            Politica = new PoliticaInfo();
        }
        #endregion
    }
}

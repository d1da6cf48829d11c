/*
 * Holds a device's on/off value for one policy. IdPolitica selects the policy, PoliticaValue
 * defaults to false, and Politica starts as an empty PoliticaInfo.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class DispositivoPoliticaItem : TrackableItem
    {
        #region Propiedades
        public int IdPolitica { get; set; }
        public bool PoliticaValue { get; set; }
        public PoliticaInfo Politica { get; set; }
        #endregion

        #region Constructor
        public DispositivoPoliticaItem()
        {
            Politica = new PoliticaInfo();
        }
        #endregion
    }
}

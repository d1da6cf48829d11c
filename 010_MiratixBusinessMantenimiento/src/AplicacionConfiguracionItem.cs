/*
 * Links an application to one configuration entry through IdConfiguracion. The constructor gives
 * Configuracion an empty ConfiguracionInfo, so it is never null, and sets EnviarQr to true by
 * default.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class AplicacionConfiguracionItem : TrackableItem
    {
        #region Propiedades
        public int IdConfiguracion { get; set; }

        public ConfiguracionInfo Configuracion { get; internal set; }

        public bool EnviarQr { get; set; }
        #endregion

        #region Constructor
        public AplicacionConfiguracionItem()
        {
            Configuracion = new ConfiguracionInfo();
            EnviarQr = true;
        }
        #endregion
    }
}

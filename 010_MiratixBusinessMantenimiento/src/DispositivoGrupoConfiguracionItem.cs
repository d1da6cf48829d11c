/*
 * Links a device group to one configuration by IdConfiguracion. Unlike the per-device item, it
 * carries no value, and Configuracion starts as an empty ConfiguracionInfo.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class DispositivoGrupoConfiguracionItem : TrackableItem
    {
        #region Propiedades
        public int IdConfiguracion { get; set; }

        public ConfiguracionInfo Configuracion { get; internal set; }
        #endregion

        #region Constructor
        public DispositivoGrupoConfiguracionItem()
        {
            Configuracion = new ConfiguracionInfo();
        }
        #endregion
    }
}

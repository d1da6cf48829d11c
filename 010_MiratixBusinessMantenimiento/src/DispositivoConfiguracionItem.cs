/*
 * Holds a device's value for one configuration. IdConfiguracion picks the entry, and
 * ConfiguracionValue keeps the value as text whatever DataType the linked ConfiguracionInfo
 * declares; the value starts empty.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    public class DispositivoConfiguracionItem : TrackableItem
    {
        #region Propiedades
        public int IdConfiguracion { get; set; }
        public string ConfiguracionValue { get; set; }
        public ConfiguracionInfo Configuracion { get; internal set; }
        #endregion

        #region Constructor
        public DispositivoConfiguracionItem()
        {
            ConfiguracionValue = string.Empty;
            Configuracion = new ConfiguracionInfo();
        }
        #endregion
    }
}

/*
 * Describes one device: equipment id, IMEI, phone network id, line number and account, with an
 * embedded EquipoInfo. It keeps per-device configuration values, policy values and application
 * entries in three lists. The constructor sets both strings to empty and creates Equipo and all
 * three lists, so none of them is null on a new instance.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class DispositivoInfo : CatalogInfo
    {
        #region Propiedades
        public int IdEquipo { get; set; }
        public string IMEI { get; set; }
        public int IdRedTelefonica { get; set; }
        public string NoLinea { get; set; }
        public int IdCuenta { get; set; }
        /// <summary>
        /// Marked with JsonProperty so deserialization can use the internal setter.
        /// </summary>
        [Newtonsoft.Json.JsonProperty()]
        public EquipoInfo Equipo { get; internal set; }

        public List<DispositivoConfiguracionItem> Configuraciones { get; set; }
        public List<DispositivoPoliticaItem> Politicas { get; set; }
        public List<DispositivoAplicacionItem> Aplicaciones { get; set; }
        #endregion

        #region Constructor
        public DispositivoInfo()
        {
            IMEI = string.Empty;
            NoLinea = string.Empty;
            Equipo = new EquipoInfo();
            Configuraciones = new List<DispositivoConfiguracionItem>();
            Politicas = new List<DispositivoPoliticaItem>();
            Aplicaciones = new List<DispositivoAplicacionItem>();
        }
        #endregion
    }
}

/*
 * Holds one vehicle group record: year, sub-brand, version, engine and transmission types, and
 * account. It also holds the equipment group it points to through IdEquipoGrupo, nested as
 * GrupoEquipos for JSON.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Objeto de negocio preparado para la serialización a JSON
    /// </summary>
    public class GrupoVehiculosInfo : CatalogInfo
    {
        #region Properties

        public int IdEquipoGrupo
        {
            get;
            set;
        }

        public int Anio
        {
            get;
            set;
        }

        public int IdSubMarca
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public int IdTipoMotor
        {
            get;
            set;
        }

        public int IdTipoTransmision
        {
            get;
            set;
        }

        public int IdCuenta
        {
            get;
            set;
        }

        /// <summary>
        /// JsonProperty lets Json.NET use the internal setter, so GrupoEquipos still round-trips
        /// through JSON while code outside this assembly can only read it.
        /// </summary>
        [JsonProperty]
        public GrupoEquiposInfo GrupoEquipos
        {
            get;
            internal set;
        }

        #endregion

        #region Constructors

        public GrupoVehiculosInfo()
        {
            this.Version = string.Empty;
            this.GrupoEquipos = new GrupoEquiposInfo();
        }

        #endregion
    }
}

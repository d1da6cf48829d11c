/*
 * Catalog entry for a complemento that ties a name, a description and a version string to a
 * software id and a license id. The constructor sets the strings to empty and creates both
 * embedded objects.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Mantenimiento
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ComplementoInfo : CatalogInfo
    {
        #region Propiedades
        public string Nombre { get; set; }
        public int IdSoftware { get; set; }
        public int IdLicencia { get; set; }
        public string Descripcion { get; set; }
        public string NoVersion { get; set; }

        /// <summary>
        /// JsonProperty lets Json.NET use the internal setter when deserializing, so Software and
        /// Licencia are filled from JSON even though outside code cannot assign them.
        /// </summary>
        [JsonProperty()]
        public SoftwareInfo Software { get; internal set; }
        [JsonProperty()]
        public LicenciaInfo Licencia { get; internal set; }
        #endregion

        #region Constructor
        public ComplementoInfo()
        {
            Nombre = string.Empty;
            Descripcion = string.Empty;
            NoVersion = string.Empty;
            Software = new SoftwareInfo();
            Licencia = new LicenciaInfo();
        }
        #endregion
    }
}

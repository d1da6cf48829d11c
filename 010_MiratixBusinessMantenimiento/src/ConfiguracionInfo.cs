/*
 * Catalog entry for one configuration key, made up entirely of strings: name, KeyConfiguracion,
 * default value, description, Tipo and DataType. The constructor sets each of them to empty, so a
 * fresh instance never holds a null string.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Mantenimiento
{
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptOut)]
    public class ConfiguracionInfo : CatalogInfo
    {
        #region Propiedades
        public string Nombre { get; set; }
        public string KeyConfiguracion { get; set; }
        public string DefaultValue { get; set; }
        public string Descripcion { get; set; }
        public string Tipo { get; set; }
        public string DataType { get; set; }
        #endregion

        #region Constructor
        public ConfiguracionInfo()
        {
            Nombre = string.Empty;
            KeyConfiguracion = string.Empty;
            DefaultValue = string.Empty;
            Descripcion = string.Empty;
            Tipo = string.Empty;
            DataType = string.Empty;
        }
        #endregion
    }
}

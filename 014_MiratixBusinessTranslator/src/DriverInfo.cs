using Miratix.Kernel.Business;
using Miratix.Kernel.Custom;
using Newtonsoft.Json;

namespace Miratix.Business.Translator
{
    /// <summary>Información del driver</summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DriverInfo : CatalogInfo
    {
        #region Atributos
        /// <summary>Nombre del driver</summary>
        [JsonProperty]
        public string Nombre { get; set; }

        /// <summary>Identificador del ensamblado</summary>
        [JsonProperty]
        public int IdEnsamblado { get; set; }

        /// <summary>Clase a utilizar</summary>
        [JsonProperty]
        public string Clase { get; set; }

        /// <summary>Regresa la información del ensamblado</summary>
        [JsonProperty]
        public EnsambladoInfo Ensamblado { get; internal set; }

        /// <summary>Constructor de la clase</summary>
        public DriverInfo()
        {
            // Ensamblado is not set here and stays null unless DriverService.GetDetail finds
            // IdEnsamblado greater than zero.
            Nombre = string.Empty;
            Clase = string.Empty;
        }
        #endregion

    }
}

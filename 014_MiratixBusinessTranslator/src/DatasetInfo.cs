using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.Translator
{
    /// <summary>Clase con la información de los datasets</summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DatasetInfo : CatalogInfo
    {
        #region Atributos
        /// <summary>Nombre del dataset</summary>
        [JsonProperty]
        public string Nombre { get; set; }

        /// <summary>Identificador del conector</summary>
        [JsonProperty]
        public int IdDriver { get; set; }

        /// <summary>Regresa si se permite el modo de sentencia</summary>
        [JsonProperty]
        public bool AllowSentence { get; set; }

        /// <summary>Propiedad para la sentencia en caso de usar el modo de sentencia</summary>
        [JsonProperty]
        public string Sentence { get; set; }

        /// <summary>Propiedad que contiene los parametros del dataset</summary>
        [JsonProperty]
        public List<ParameterInfo> Parameters { get; set; }

        /// <summary>Propiedad con los campos a consultar</summary>
        [JsonProperty]
        public List<FieldInfo> Fields { get; set; }

        /// <summary>Propiedad con información del driver a usar</summary>
        [JsonProperty]
        public IDriver Driver { get; set; }

        /// <summary>Propiedad con la información del dataset</summary>
        [JsonProperty]
        public DataTable Data { get; set; }

        /// <summary>Constructor de la clase</summary>
        public DatasetInfo()
        {
            // Parameters and Fields start as empty lists because ReadData and WriteData call
            // ToArray on them. Driver and Data stay null until one of those methods fills them.
            Nombre = string.Empty;
            Sentence = string.Empty;
            Parameters = new List<ParameterInfo>();
            Fields = new List<FieldInfo>();
        }
        #endregion        
    }
}

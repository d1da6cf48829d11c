using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Analytic
{
    /// <summary>
    /// Entidad que representa una consulta
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class QueryInfo : CatalogInfo
    {
        /// <summary>
        /// OptOut serializes every public member unless it is marked ignored. Strings and lists
        /// start empty, so a new instance has no null members. Only this assembly can replace
        /// Columns.
        /// </summary>
        public QueryInfo()
        {
            this.Nombre = String.Empty;
            this.Sentence = String.Empty;
            this.Parameters = new List<ParameterInfo>();
            this.Columns = new List<QueryColumnInfo>();
        }

        /// <summary>
        /// Nombre de la consulta
        /// </summary>
        public string Nombre { get; set; }
        /// <summary>
        /// Sentencia que se va a ejecutar
        /// </summary>
        public string Sentence { get; set; }
        /// <summary>
        /// Tiempo máximo esperado
        /// </summary>
        public int TimeWait { get; set; }
        /// <summary>
        /// Lista de los parámetros de la sentencia
        /// </summary>
        public List<ParameterInfo> Parameters { get; set; }
        /// <summary>
        /// identificador del origen de datos
        /// </summary>
        public int idDataSource { get; set; }

        /// <summary>
        /// Colecciónd de columnas
        /// </summary>
        public List<QueryColumnInfo> Columns { get; internal set; }

    }
}

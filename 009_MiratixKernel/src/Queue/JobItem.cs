using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Miratix.Kernel.Queue
{
    /// <summary>
    /// Representa los datos de un elemento de la cola de procesos.
    /// </summary>
    public class JobItem
    {
        /// <summary>
        /// Property names match the result columns, since lists of this type are filled by mapping
        /// table columns by name.
        /// </summary>
        public int ID { get; set; }
        public string Origen { get; set; }
        public bool Completado { get; set; }
        public bool Ejecutando { get; set; }
        public int CantidadErrores { get; set; }
        public string ErrorEjecucion { get; set; }
        public string Referencia { get; set; }
        public DateTime FechaReferencia { get; set; }
        public DateTimeOffset FechaProgramada { get; set; }
        /// <summary>
        /// Internal setters; the values come only from the database mapping, which JsonProperty
        /// lets Json.NET assign.
        /// </summary>
        [JsonProperty]
        public DateTimeOffset FechaInicio { get; internal set; }
        [JsonProperty]
        public DateTimeOffset FechaCompletado { get; internal set; }
    }

    /// <summary>
    /// Representa los datos de un job schedulado para su ejecución
    /// </summary>
    public class JobSchedule
    {
    }
}

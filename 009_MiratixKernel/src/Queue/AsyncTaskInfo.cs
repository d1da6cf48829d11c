using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Miratix.Kernel.Queue
{
    /// <summary>
    /// Implementación del Task a programar en el cliente
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class AsyncTaskInfo
    {
        public int IdAsyncTask { get; set; }
        public DateTime FechaSys { get; set; }

        public DateTimeOffset HoraInicio { get; set; }

        public DateTimeOffset HoraFin { get; set; }

        public int TimeWait { get; set; }

        public string Referencia { get; set; }

        public bool Cancelado { get; set; }

        public bool Completo { get; set; }

        public bool Ejecutando { get; set; }

        public bool Error { get; set; }

        public string ErrorEjecucion { get; set; }

        public string Result { get; set; }

        /// <summary>
        /// Runtime handles are kept alongside the data; they are excluded from the opt-out
        /// serialization.
        /// </summary>
        [JsonIgnore]
        public Task Task { get; set; }

        [JsonIgnore]
        public CancellationTokenSource TokenSource { get; set; }


        
        #region constructors

        /// <summary>
        /// Inicializa una nueva instancia de la clase <see cref="AsyncTaskInfo"/>.
        /// </summary>
        public AsyncTaskInfo()
        {
            // Holds only the local date with the time cut off, taken when the object is built.
            this.FechaSys = System.DateTime.Now.Date;
            // Strings start empty rather than null so clients can read them without null checks.
            this.Referencia = string.Empty;
            this.ErrorEjecucion = string.Empty;
            this.Result = string.Empty;
        }

        #endregion
    }
}

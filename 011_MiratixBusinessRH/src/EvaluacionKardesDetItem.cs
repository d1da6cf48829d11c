/*
 * Carries one evaluated day for an employee: status, incidence id, punch times, an error flag and
 * text, and the linked employee and incidence objects.
 */
using System;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Search;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    /// <summary>
    /// OptOut has Json.NET serialize every public member, nested objects included, unless marked
    /// ignored.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class EvaluacionKardesDetItem : TrackableItem
    {
        public int ID { get; set; }

        public DateTime Fecha { get; set; }

        public int IdEmpleado { get; set; }

        public string Estatus { get; set; }

        public int IdIncidencia { get; set; }

        public DateTime? Entrada { get; set; }
         public DateTime? Salida { get; set; }
        public DateTime? ComidaInicio { get; set; }
        public DateTime? ComidaFin { get; set; }
        public bool Error { get; set; }

        public string ErrorText { get; set; }

        public EmpleadoInfo Empleado { get; set; }

        public IncidenciaInfo Incidencia { get; set; }
        public EvaluacionKardesDetItem()
        {
            // Starts empty rather than null until an error is recorded.
            ErrorText = string.Empty;
        }
    }
}

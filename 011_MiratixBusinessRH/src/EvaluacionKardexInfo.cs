/*
 * Holds the input and results of an evaluation run: a date range, several numeric identifiers,
 * three regenerate flags, a status code and a list of detail items.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    /// <summary>
    /// OptOut serializes every public property unless it is marked to be ignored.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class EvaluacionKardexInfo
    {
        public int ID { get; set; }
        public DateTime FechaIni { get; set; }
        public DateTime FechaFin { get; set; }
        public int IdEmpleado { get; set; }
        public int IdChecador { get; set; }
        public int IdDepartamento { get; set; }
        public int IdHorario { get; set; }
        public int IdTurno { get; set; }
        public bool RegenerarPeriodo { get; set; }
        public bool RegenerarChecada { get; set; }
        public bool RegenerarKardex { get; set; }
        public string Estatus { get; set; }
        public int IdBranch { set; get; }
        public List<EvaluacionKardesDetItem> Details { get; set; }

        /// <summary>
        /// Details is never null after construction, and Estatus starts as "G".
        /// </summary>
        public EvaluacionKardexInfo()
        {
            Details = new List<EvaluacionKardesDetItem>();
            Estatus = "G";
        }
    }
}

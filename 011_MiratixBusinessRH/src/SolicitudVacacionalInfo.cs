/*
 * A vacation request for one employee with its date range, authorisation id and detail spans.
 */
using Miratix.Business.RH.Tiempo;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Linq;



namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class SolicitudVacacionalInfo : DocumentInfo<SolicitudVacacionalDetail>
    {

        public int IdEmpleado { get; set; }        

        public DateTime FechaIni { get; set; }
        public DateTime FechaFin { get; set; }

        /// <summary>
        /// Sums Dias over lines whose State is not "DELETED". For example, lines of 3, 2 and a
        /// deleted 4 give 5.
        /// </summary>
        public decimal TotalDias { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Dias); } }

        public int IdAutorizacion { get; set; }

        public SolicitudVacacionalInfo()
        {
            
        }
    }
}

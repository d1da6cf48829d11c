/*
 * PeriodoInfo is a document tied to an exercise through IdEjercicio and Ejercicio, with start,
 * end, opening and closing times as DateTimeOffset values. Estatus and Ejercicio have internal
 * setters marked JsonProperty, so Json.NET can still fill them. The constructor creates an empty
 * EjercicioInfo so Ejercicio starts non-null. PeriodoItem is a flat serializable row that keeps
 * every field except the dates as text.
 */
using System;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    [Serializable]
    [Newtonsoft.Json.JsonObject(memberSerialization: Newtonsoft.Json.MemberSerialization.OptOut)]
    public partial class PeriodoInfo : DocumentInfo<PeriodoDetail>
    {
        public string IdEjercicio { get; set; }
        public System.DateTime FechaEjercicio { get; set; }
        public int IdMes { get; set; }
        public DateTimeOffset FechaIni { get; set; }
        public DateTimeOffset FechaFin { get; set; }
        public DateTimeOffset FechaApertura { get; set; }
        public DateTimeOffset FechaCierre { get; set; }
        [Newtonsoft.Json.JsonProperty]
        public string Estatus { get; internal set; }
        [Newtonsoft.Json.JsonProperty]
        public EjercicioInfo Ejercicio { get; internal set; }

        public PeriodoInfo()
            : base()
        {
            this.IdEjercicio = string.Empty;
            this.Estatus = string.Empty;

            this.Ejercicio = new EjercicioInfo();
        }
    }

    [Serializable]
    public partial class PeriodoDetail : DocumentDetail
    {

        public PeriodoDetail() : base()
        {
            
        }
    }

    /// <summary>
    /// Its dates are plain DateTime values, unlike the DateTimeOffset fields of PeriodoInfo.
    /// </summary>
    [Serializable]
    public class PeriodoItem
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
        public string Mes { get; set; }
        public string Ejercicio { get; set; }
        public DateTime FechaApertura { get; set; }
        public DateTime FechaCierre { get; set; }
        public string status { get; set; }
        public string workflowTag { get; set; }
    }
}

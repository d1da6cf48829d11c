using System;
using System.Data;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Utils;
using Miratix.Kernel;
using Newtonsoft.Json;


namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// OptOut serializes every public member, including the computed totals and Asociaciones.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class PolizaInfo : DocumentInfo<PolizaDetail>
    {
        internal string _IdEjercicio;
        internal string _IdPeriodo;
        internal DateTime _FechaPeriodo;
        internal DateTime _HoraContabilizacion;
        public DataTable Asociaciones { get; set; }

        public int Folio { get; set; }
        public int IdPolizaTipo { get; set; }
        public int IdPolizaOrigen { get; set; } //Para que las polizas sean copiadas al contabilizar documentos en Recurso
        public int IdPolizaPerfil { get; set; }
        public int IdDivisa { get; set; }
        public Decimal TipoCambio { get; set; }
        public String Concepto { get; set; }

        public DateTime HoraContabilizacion { get; set; }

        /// <summary>
        /// Empty means export does not apply; any content marks the entry as still to be exported.
        /// </summary>
        public String ImportacionEstatus { get; set; } //vacío por no aplica, fecha por Exitosa o última fecha de intento de exportación con error, Cuando contiene datos se considera que se debe de exportar

        public String IdEjercicio { get { return _IdEjercicio; } }
        public String IdPeriodo { get { return _IdPeriodo; } }
        public DateTime FechaPeriodo { get { return _FechaPeriodo; } }

        /// <summary>
        /// Lines in state DELETED are excluded so pending removals do not count toward the totals.
        /// </summary>
        public Decimal Cargos { get { return this.Details.Where(d=>d.State != "DELETED" && d.Afectador == "C").Sum(d=>d.Importe); } }
        public Decimal Abonos { get { return this.Details.Where(d=>d.State != "DELETED" && d.Afectador == "A").Sum(d => d.Importe); } }


        public PolizaInfo()
            : base()
        {
            this.Concepto = String.Empty;
            this.ImportacionEstatus = String.Empty;
            // Starts as an empty table so callers can read it without checking for null.
            this.Asociaciones = new DataTable();
        }
    }
}

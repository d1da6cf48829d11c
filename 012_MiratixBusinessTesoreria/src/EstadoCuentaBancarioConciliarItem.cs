/*
 * A flat row that puts statement movement fields (suffix EC) beside póliza fields, including
 * Contpac ids, together with a Sel flag and Color and Cont integers. The layout suits a list where
 * rows are picked for reconciliation.
 */
using System;

namespace Miratix.Business.Tesoreria
{
    public class EstadoCuentaBancarioConciliarItem
    {
        public bool Sel { get; set; }
        public string Origen { get; set; }
        public int IdEstadosCuentaBancariosDet { get; set; }
        public DateTime FechaMovimientoEC { get; set; }
        public DateTime FechaPoliza { get; set; }
        public decimal AbonoPoliza { get; set; }
        public string CuentaPoliza { get; set; }
        public int FolioPoliza { get; set; }
        public string ReferenciaPoliza { get; set; }
        public string ConceptoPoliza { get; set; }
        public string ConceptoEC { get; set; }
        public string ReferenciaEC { get; set; }
        public string IdReferenciaDocumento { get; set; }
        public string IdPoliza { get; set; }
        public int IdPolizaDet { get; set; }
        /// <summary>
        /// The two Contpac ids are not assigned in the constructor and keep the int default of 0.
        /// </summary>
        public int IdPolizaContpac { get; set; }
        public int IdPolizaDetContpac { get; set; }
        public int Color { get; set; }
        public int Cont { get; set; }
        /// <summary>
        /// Every string field starts empty, so code reading a fresh item never meets a null string.
        /// Both dates start at 1 January 1900 rather than DateTime.MinValue, and Sel starts false.
        /// </summary>
        public EstadoCuentaBancarioConciliarItem()
        {
            this.Sel = false;
            this.Origen = string.Empty;
            this.IdEstadosCuentaBancariosDet = 0;
            this.FechaMovimientoEC = new DateTime(1900, 1, 1);
            this.FechaPoliza = new DateTime(1900, 1, 1);
            this.AbonoPoliza = 0;
            this.CuentaPoliza = string.Empty;
            this.FolioPoliza = 0;
            this.ReferenciaPoliza = string.Empty;
            this.ConceptoPoliza = string.Empty;
            this.ConceptoEC = string.Empty;
            this.ReferenciaEC = string.Empty;
            this.IdReferenciaDocumento = string.Empty;
            this.IdPoliza = string.Empty;
            this.IdPolizaDet = 0;
            this.Color = 0;
            this.Cont = 0;
        }
    }
}

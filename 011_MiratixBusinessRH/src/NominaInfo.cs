/*
 * Holds a payroll document made of NominaDetail lines. Integer ids point to its class, type and
 * payment periodicity, and object properties can carry the matching records.
 */
using Miratix.Kernel.Business;
using Microsoft.Reporting.WebForms;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlClient;





namespace  Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class NominaInfo : DocumentInfo<NominaDetail>
    {
        public int IdClaseNomina { get; set; }
        public int IdTipoNomina { get; set; }
        public int IdPeriodicidadPago { get; set; }
        public int IdPeriodicidadPagoPeriodo { get; set; }
        public List<NominaEmpleadoItem> Empleados { get; set; }

        public ClaseNomina  ClaseNomina { get; set; }
        public TipoNominaInfo TipoNomina { get; set; }
        public PeriodicidadPagoInfo PeriodicidadPago { get; set; }
        public PeriodoItem Periodo { get; set; }
        public NominaEmpleadoItem Empleado { get; set; }
        

        public NominaInfo()
        {
            // Only Empleados is built up front, so the list is never null while the object
            // properties stay null.
            Empleados = new List<NominaEmpleadoItem>();
        }
    }
}

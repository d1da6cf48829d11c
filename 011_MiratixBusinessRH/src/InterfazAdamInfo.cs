/*
 * Holds a header with a date range, department, company, branch and job identifiers and an
 * incident count, plus a list of per-employee, per-day incident rows.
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
    public class InterfazAdamInfo
    {
        public Int32 ID { get; set; }
        public Int32 IdDepartamento { get; set; }
        public Int32 IdEmpresaAdam { get; set; }
        public DateTime FechaIni { get; set; }
        public DateTime FechaFin { get; set; }
        public Int32 Incidencias { get; set; }
        public Int32 IdSucursal { get; set; }
        public Int32 IdJob { get; set; }
        public List<InterfazAdamDet> Details { get; set; }

        /// <summary>
        /// Details starts as an empty list. IdJob is set explicitly to 0, the same as its default
        /// value.
        /// </summary>
        public InterfazAdamInfo()
        {
            Details = new List<InterfazAdamDet>();
            IdJob = 0;
        }
    }

    /// <summary>
    /// Each row pairs an employee, shown by ID, code and name, with a date, an incident ID and
    /// name, a folio, a branch and a shift.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class InterfazAdamDet
    {
        public Int32 ID { get; set; }
        public DateTime Fecha { get; set; }
        public Int32 IdSucursal { get; set; }
        public Int32 IdEmpleado { get; set; }
        public String CodigoEmpleado { get; set; }
        public String Empleado { get; set; }
        public Int32 IdIncidencia { get; set; }
        public String Incidencia { get; set; }
        public String Folio { get; set; }
        public Int32 IdTurno { get; set; }
    }
}

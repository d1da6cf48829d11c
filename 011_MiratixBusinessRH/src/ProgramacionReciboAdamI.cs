/*
 * Describes a scheduled payroll-receipt run. ProgramacionReciboAdamInfo names the company, payroll
 * class, type, year and period, and carries flags for the cancel, generate, stamp and send steps.
 * Its ProgramacionReciboAdamDetail lines log each employee's record and process text with a date
 * and time.
 */
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Data.Common;
using System.Data.SqlClient;


namespace Miratix.Business.RH
{
    public class ProgramacionReciboAdamDetail : DocumentDetail
    {
        public string IdProgramacionReciboAdam { get; set; }
        public DateTime FechaProgramacionReciboAdam { get; set; }
        public DateTime Fecha { get; set; }
        public DateTime Hora { get; set; }
        public int IdEmpleado { get; set; }
        public string Registro { get; set; }
        public string Proceso { get; set; }

        public string NumTrabajador { get; set; }
        public string Empleado { get; set; }

        public ProgramacionReciboAdamDetail()
        {
            // Registro and Proceso start empty rather than null, so a new line's text can be
            // written or appended without a null check.
            Registro = string.Empty;
            Proceso = string.Empty;
        }
    }
    /// <summary>
    /// Gestión de Programaciones para la generación de nominas
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class ProgramacionReciboAdamInfo : DocumentInfo<ProgramacionReciboAdamDetail>
    {
        public string ClaseNomina { get; set; }
        public string TipoNomina { get; set; }
        public int Anio { get; set; }
        public int Periodo { get; set; }
        public string Compania { get; set; }
        public DateTime FechaProgramacion { get; set; }
        public bool Cancelar { get; set; }
        public bool Generar { get; set; }
        public bool Timbrar { get; set; }
        public bool Enviar { get; set; }
        public int IdBeneficiario { get; set; }
        public int IdPresupuesto { get; set; }
        public int IdCategoriaPresupuestal { get; set; }
        public int IdEmpresaAdam { get; set; }
        public int Recibos { get; set; }
        public string Tipo { get; set; }
        public string Observacion { get; set; }

        public ProgramacionReciboAdamInfo()
        {
            // The inherited FechaAfectacion is stamped with the current UTC time when the object
            // is built, so a new schedule has a date before any caller sets one.
            FechaAfectacion = DateTimeOffset.UtcNow;
 
            ClaseNomina = string.Empty;
            TipoNomina = string.Empty;
            Compania = string.Empty;
            // Tipo defaults to "R" for every new schedule, while the other string fields default
            // to empty.
            Tipo = "R";
            Observacion = string.Empty;
        }
    }
}

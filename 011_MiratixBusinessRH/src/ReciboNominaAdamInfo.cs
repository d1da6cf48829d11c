/*
 * Data carriers for payroll receipts keyed by company, payroll class, type, year and period.
 * AdamNominaInfo holds that key. NominaAdamInfo wraps it with a run's concept, date, step flags,
 * employee, receipt header and detail tables, and substitutions. ReciboNominaAdamEmpleado maps one
 * employee number to a receipt id and date, and ReciboNominaAdamInfo is the receipt document with
 * its stamping status. Every class here except ReciboNominaAdamDetail is marked OptOut, so
 * Json.NET writes all of its public properties unless excluded.
 */
using Miratix.Kernel.Business;
using System;
using System.Collections.Generic;
using System.Data;

using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class AdamNominaInfo
    {
        public int IdEmpresaAdam { get; set; }
        public string Compania { get; set; }
        public string ClaseNomina { get; set; }
        public string TipoNomina { get; set; }
        public int Anio { get; set; }
        public int Periodo { get; set; }

        public AdamNominaInfo()
        {
            // The string parts of the key start empty, so comparing or joining them needs no null
            // check; the integer parts default to zero.
            Compania = string.Empty;
            ClaseNomina = string.Empty;
            TipoNomina = string.Empty;
        }

    }


    [JsonObject(MemberSerialization.OptOut)]
    public class SustitucionInfo
    {
        public string IdReciboNominaAdam { get; set; }
        public string Empleado { get; set; }

        public SustitucionInfo()
        {
            IdReciboNominaAdam = string.Empty;
            Empleado = string.Empty;
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class NominaAdamInfo
    {

        public string Concepto { get; set; }
        public DateTime Fecha { get; set; }
        public string Empleado { get; set; }
        public int NoLiquidacion { get; set; }
        public bool ProCancelar { get; set; }
        public bool ProGenerar { get; set; }
        public bool ProTimbrar { get; set; }
        public bool ProEnviar { get; set; }

        public string Tipo { get; set; }
        public int IdEmpleado { get; set; }
        public AdamNominaInfo Nomina { get; set; }
        public DataTable dtReciboTit { get; set; }
        public DataTable dtReciboDet { get; set;}
        public int IdSucursal { get; set;}
        public string UUID { get; set;}
        public List<SustitucionInfo> Sustituciones { get; set; }

        public DataTable DataTiposPerDed { get; set; }
        public CompaniaInfo Compania { get; set; }


        public NominaAdamInfo()
        {
            Concepto = string.Empty;
            // Fecha uses the local clock, unlike the UTC stamp set in ReciboNominaAdamInfo, so
            // mixing the two needs an explicit conversion.
            Fecha = DateTime.Now;
            Empleado = string.Empty;
            Tipo = string.Empty;
            UUID = string.Empty;

            // Nomina is created here so its key fields can be set at once. Sustituciones, the
            // DataTables and Compania stay null until assigned.
            Nomina = new AdamNominaInfo();
        }
    }

    [JsonObject(MemberSerialization.OptOut)]
    public class ReciboNominaAdamEmpleado
    {
        public int IdRecibosNominaAdamEmpleado { get; set; }
        public string Compania { get; set; }
        public string ClaseNomina { get; set; }
        public string TipoNomina { get; set; }
        public int Anio { get; set; }
        public int Periodo { get; set; }
        public string NumTrabajador { get; set; }
        public string IdReciboNominaAdam { get; set; }
        public DateTime FechaReciboNominaAdam { get; set; }

        public ReciboNominaAdamEmpleado()
        {
            Compania = string.Empty;
            ClaseNomina = string.Empty;
            TipoNomina = string.Empty;
            IdReciboNominaAdam = string.Empty;
            // Only the date part of the local clock is kept, so the time is midnight.
            FechaReciboNominaAdam = DateTime.Now.Date;
        }

    }

    [JsonObject(MemberSerialization.OptOut)]
    public class ReciboNominaAdamInfo : DocumentInfo<ReciboNominaAdamDetail>
    {
        public string IdReciboNomina { get; set; }
        public DateTime FechaReciboNomina { get; set; }
        public string NumTrabajador { get; set; }
        public string Trabajador { get; set; }
        public string Departamento { get; set; }
        public string Puesto { get; set; }
        public string PeriodicidadPago { get; set; }
        public int Calendario { get; set; }
        public string ClaseNomina { get; set; }
        public string TipoNomina { get; set; }
        public int Anio { get; set; }
        public int Periodo { get; set; }
        public string Compania { get; set; }
        public int NumeroLiquidacion { get; set; }
        public DateTime FechaLiquidacion { get; set;}
        public string TipoRecibo { get; set; }
        /// <summary>
        /// Timbrado, Error and ErrorTimbrado start as false, false and empty on a new receipt.
        /// </summary>
        public bool Timbrado { get;set;}
        public bool Error { get; set; }
        public string ErrorTimbrado { get; set; }


        public ReciboNominaAdamInfo()
        {
            // FechaAfectacion comes from the UTC clock while FechaReciboNomina below takes local
            // time. The two can differ by the machine's offset, even by a whole day near midnight.
            FechaAfectacion = DateTimeOffset.UtcNow;

            IdReciboNomina = string.Empty;
            FechaReciboNomina = DateTime.Now;
            NumTrabajador = string.Empty;
            Trabajador = string.Empty;
            Departamento = string.Empty;
            Puesto = string.Empty;
            PeriodicidadPago = string.Empty;
            ClaseNomina = string.Empty;
            TipoNomina = string.Empty;
            Compania = string.Empty;
            TipoRecibo = string.Empty;
            ErrorTimbrado = string.Empty;
        }
    }
}

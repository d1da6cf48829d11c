/*
 * Plain data model for the nomina complement. NominaInfo holds the pay period dates and days paid,
 * the issuer and recipient, and optional sections for separation and retirement alongside the item
 * collections. No type here has logic beyond its constructor defaults: callers fill properties
 * directly, and any optional section left null has to be treated as absent when read.
 */
using System;

namespace Miratix.Business.Contabilidad.Nomina
{
    /// <summary>
    /// Complemento de nómina 1.2 de un comprobante fiscal. Emisor y Receptor se crean siempre; las colecciones
    /// (percepciones, deducciones, otros pagos, incapacidades) quedan nulas hasta que se agrega la primera.
    /// </summary>
    public class NominaInfo
    {
        /// <summary>
        /// Only these three properties get values here: dates stay DateTime.MinValue and decimals 0
        /// until a caller sets them.
        /// </summary>
        public NominaInfo()
        {
            Version = "1.2";
            Emisor = new EmisorInfo();
            Receptor = new ReceptorInfo();
        }

        public string Version { get; set; }
        public string TipoNomina { get; set; }
        /// <summary>
        /// DateTime is not nullable, so an unset payment date reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime FechaPago { get; set; }
        public DateTime FechaInicialPago { get; set; }
        public DateTime FechaFinalPago { get; set; }
        /// <summary>
        /// Because this is decimal, fractional day counts can be stored.
        /// </summary>
        public decimal NumDiasPagados { get; set; }

        public EmisorInfo Emisor { get; set; }
        public ReceptorInfo Receptor { get; set; }

        public PercepcionCollection Percepciones { get; set; }
        public DeduccionCollection Deducciones { get; set; }
        public OtroPagoCollection OtrosPagos { get; set; }
        public IncapacidadCollection Incapacidades { get; set; }

        /// <summary>
        /// Both stay null unless a caller assigns them, since no constructor creates them.
        /// </summary>
        public SeparacionIndemnizacionInfo SeparacionIndemnizacion { get; set; }
        public JubilizacionInfo Jubilazion { get; set; }

        /// <summary>
        /// Jubilación, pensión o retiro del recibo.
        /// </summary>
        public class JubilizacionInfo
        {
            /// <summary>
            /// Every amount in this class defaults to 0 when unset.
            /// </summary>
            public decimal TotalUnaExhibicion { get; set; }
            public decimal TotalParcialidad { get; set; }
            public decimal MontoDiario { get; set; }
            public decimal IngresoAcumulable { get; set; }
            public decimal IngresoNoAcumulable { get; set; }
        }
    }

    public class EmisorInfo
    {
        public string RFC { get; set; }
        public string Nombre { get; set; }
        public string Curp { get; set; }
        public string RegistroPatronal { get; set; }
        public string RfcPatronOrigen { get; set; }
    }

    /// <summary>
    /// Sindicalizado lleva el texto del complemento ("Sí" o "No"). SubContratacion queda nula hasta que se agrega una.
    /// </summary>
    public class ReceptorInfo
    {
        public string Curp { get; set; }
        public string NumSeguridadSocial { get; set; }
        /// <summary>
        /// An unset start date reads as DateTime.MinValue, as with the NominaInfo dates.
        /// </summary>
        public DateTime FechaInicioRelLaboral { get; set; }
        public string Antiguedad { get; set; }
        public string RiesgoPuesto { get; set; }
        /// <summary>
        /// Both salary amounts default to 0 until set.
        /// </summary>
        public decimal SalarioBaseCotApor { get; set; }
        public decimal SalarioDiarioIntegrado { get; set; }
        public string TipoContrato { get; set; }
        public string Sindicalizado { get; set; }
        public string TipoJornada { get; set; }
        public string TipoRegimen { get; set; }
        public string NumEmpleado { get; set; }
        public string Departamento { get; set; }
        public string Puesto { get; set; }
        public string Banco { get; set; }
        public string CuentaBancaria { get; set; }
        public string PeriodicidadPago { get; set; }
        public string ClaveEntFed { get; set; }
        public SubContratacionInfoCollection SubContratacion { get; set; }
    }

    public class SeparacionIndemnizacionInfo
    {
        public decimal TotalPagado { get; set; }
        /// <summary>
        /// NumAniosServicio is int, so it holds whole years only, while the amounts around it are
        /// decimal.
        /// </summary>
        public int NumAniosServicio { get; set; }
        public decimal UltimoSueldoMensOrd { get; set; }
        public decimal IngresoAcumulable { get; set; }
        public decimal IngresoNoAcumulable { get; set; }
    }
}

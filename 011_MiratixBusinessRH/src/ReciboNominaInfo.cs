/*
 * Models a payroll receipt as a fiscal voucher. Detail lines hold perceptions, deductions and
 * other payments, and computed properties fold them into subtotal, discount and total each time
 * they are read. Nested EmisorInfo and ReceptorInfo carry issuer and employee data. Three
 * collection types manage related vouchers, subcontracting and overtime, with Add overloads that
 * build each item from plain values. Because the class is OptOut, Json.NET writes the computed
 * totals but skips them when reading, since they have no setter.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using Microsoft.Reporting.WebForms;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Miratix.Business.RH
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ReciboNominaInfo : DocumentInfo<ReciboNominaDetail>
    {
        public string IdComprobante { get; set; }
        public DateTime FechaComprobante { get; set; }
        public string TipoNomina { get; set; }
        public int IdEmpleado { get; set; }
        public string Trabajador { get; set; }

        public decimal PercepcionGravado
        {
            get
            {
                // Counts only lines whose IdPercepcion is positive, so a line with a zero id is
                // left out even if Gravado is set. A line with both a perception and a deduction
                // id counts in both totals.
                return Details.Where(r => r.IdPercepcion > 0).Sum(r => r.Gravado);
            }
        }

        public decimal PercepcionExento
        {
            get
            {
                return Details.Where(r => r.IdPercepcion > 0).Sum(r => r.Exento);
            }
        }

        public decimal Deduccion
        {
            get
            {
                // Deductions and other payments sum Importe, not Gravado or Exento.
                return Details.Where(r => r.IdDeducccion > 0).Sum(r => r.Importe);
            }
        }

        public decimal OtrosPagos
        {
            get
            {
                return Details.Where(r => r.IdOtroPago > 0).Sum(r => r.Importe);
            }
        }

        public decimal SubTotal
        {
            get
            {
                // Example: perception lines with Gravado 1000 and Exento 200 plus an other payment
                // of 50 give 1250. With deductions of 300, Total below is 950.
                return PercepcionGravado + PercepcionExento + OtrosPagos;
            }
        }

        public decimal Descuento
        {
            get
            {
                return Deduccion;
            }
        }

        public decimal Total
        {
            get
            {
                // Recomputed on every read from the current Details, so a change to any line shows
                // at once and nothing is cached. If deductions exceed the subtotal the result is
                // negative, since nothing clamps it.
                return SubTotal - Descuento;
            }
        }
        public decimal NumDiasPago { get; set; }
        public DateTime FechaPago { get; set; }
        public DateTime FechaInicialPago { get; set; }
        public DateTime FechaFinalPago { get; set; }
        public int IdBanco { get; set; }
        public string LugarExpedicion { get; set; }
        public string IdCuentaPorPagar { get; set; }
        public DateTime FechaCuentaPorPagar { get; set; }
        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }
        public string IdDocumento { get; set; }
        public DateTime FechaDocumento { get; set; }
        public int IdCFDSerie { get; set; }
        public ComprobanteFiscalInfo ComprobanteFiscal { get; set; }
        public EmisorInfo Emisor { get; set; }
        public ReceptorInfo Receptor { get; set; }

        public RelaccionesCollection Relaciones { get; set; }
        public SubContratacionCollection SubContrataciones { get; set; }
        public ReciboNominaInfo()
        {
            IdComprobante = string.Empty;
            TipoNomina = string.Empty;
            IdCuentaPorPagar = string.Empty;
            IdDocumento = string.Empty;
            LugarExpedicion = string.Empty;
            // The three pay dates default to today's local date at midnight, so an unset period
            // starts and ends on the same day.
            FechaPago = DateTime.Now.Date;
            FechaInicialPago = DateTime.Now.Date;
            FechaFinalPago = DateTime.Now.Date;
            // Emisor, Receptor and the two collections are created here so callers can fill them
            // without null checks; ComprobanteFiscal stays null.
            Emisor = new EmisorInfo();
            Receptor = new ReceptorInfo();
            Relaciones = new RelaccionesCollection();
            SubContrataciones = new SubContratacionCollection();
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class EmisorInfo
        {
            public string RFC { get; set; }
            public string Nombre { get; set; }
            public string RegimenFiscal { get; set; }
            public string Curp { get; set; }
            public string RegistroPatronal { get; set; }
            public string OrigenRecurso { get; set; }
            public decimal MontoRecursoPropio { get; set; }
            public string RfcPatronOrigen { get; set; }

            public EmisorInfo()
            {
                // RegimenFiscal, OrigenRecurso and RfcPatronOrigen are not set here and stay null
                // until assigned.
                RFC = string.Empty;
                Nombre = string.Empty;
                Curp = string.Empty;
                RegistroPatronal = string.Empty;
            }
        }

        [JsonObject(MemberSerialization.OptOut)]
        public class ReceptorInfo
        {
            public DateTime FechaInicioRelLaboral { get; set; }
            public string Antiguedad { get; set; }
            public string TipoContrato { get; set; }
            public bool Sindicalizado { get; set; }
            public string TipoJornada { get; set; }
            public string TipoRegimen { get; set; }
            public string NumEmpleado { get; set; }
            public string Departamento { get; set; }
            public string Puesto { get; set; }
            public string RiesgoPuesto { get; set; }
            public string PeriodicidadPago { get; set; }
            public string Banco { get; set; }
            public string CuentaBancaria { get; set; }
            public decimal SalarioBaseCotApor { get; set; }
            public decimal SalarioDiarioIntegrado { get; set; }
            public string ClaveEntFed { get; set; }

            public ReceptorInfo()
            {
                Antiguedad = string.Empty;
                TipoContrato = string.Empty;
                TipoJornada = string.Empty;
                TipoRegimen = string.Empty;
                Departamento = string.Empty;
                Puesto = string.Empty;
                RiesgoPuesto = string.Empty;
                PeriodicidadPago = string.Empty;
                Banco = string.Empty;
                CuentaBancaria = string.Empty;
                ClaveEntFed = string.Empty;
            }
        }

        public class RelacionInfo : TrackableItem
        {
            public int ID { get; set; }
            public string IdComprobante { get; set; }
            public DateTime FechaComprobante { get; set; }
            public string UUID { get; set; }
            public string TipoRelacion { get; set; }

            public RelacionInfo()
            {
                IdComprobante = string.Empty;
                // New relations default to TipoRelacion "04".
                TipoRelacion = "04";
            }
        }

        public class SubContratacionInfo : TrackableItem
        {
            public int ID { get; set; }
            public string RfcLabora { get; set; }
            public decimal PorcentajeTiempo { get; set; }

            public SubContratacionInfo()
            {
                RfcLabora = string.Empty;
            }
        }

        public class HorasExtraInfo : TrackableItem
        {
            public int ID { get; set; }
            public int IdReciboNominaPercepcion { get; set; }
            public int Dias { get; set; }
            public string TiposHoras { get; set; }
            public int HorasExtra { get; set; }
            public decimal ImportePagado { get; set; }

            public HorasExtraInfo()
            {
                // TiposHoras defaults to "01" for every new overtime entry, including those built
                // by HorasExtraCollection.Add.
                TiposHoras = "01";
            }
        }

        public class RelaccionesCollection : Collection<ReciboNominaInfo.RelacionInfo>
        {
            /// <summary>
            /// Adds a relation for a voucher id and date unless one is already present. With an
            /// entry ("A", d, "U1"), adding ("B", d2, "U1") is skipped because the UUID matches.
            /// Adding ("A", d, null) is also skipped because the id and date match.
            /// </summary>
            public void Add(string idComprobante, DateTime fechaComprobante, string uuid)
            {
                // Any matching entry, by id/date or by UUID, counts as a duplicate. An empty or null
                // uuid is not used for matching.
                var obj = this.Where(r => (r.IdComprobante == idComprobante && r.FechaComprobante == fechaComprobante) || (!string.IsNullOrEmpty(uuid) && r.UUID == uuid)).FirstOrDefault();

                if (obj == null)
                {
                    ReciboNominaInfo.RelacionInfo relacion = new RelacionInfo()
                    {
                        IdComprobante = idComprobante,
                        FechaComprobante = fechaComprobante,
                        UUID = uuid
                    };

                    // Resolves to the base Collection Add with the item, not to one of the string
                    // overloads.
                    Add(relacion);
                }
            }

            public void Add(string uuid)
            {
                // Matches by UUID alone, null included, so Add(null) finds an entry whose UUID is
                // null. SingleOrDefault throws if more than one stored relation shares the UUID,
                // for instance several added by the other overload with a null UUID.
                var obj = this.Where(r => r.UUID == uuid).SingleOrDefault();

                if (obj == null)
                {
                    // Entries added this way leave IdComprobante empty and FechaComprobante at its
                    // default value.
                    ReciboNominaInfo.RelacionInfo relacion = new RelacionInfo()
                    {
                        UUID = uuid
                    };

                    Add(relacion);
                }
            }
        }

        public class SubContratacionCollection : Collection<ReciboNominaInfo.SubContratacionInfo>
        {
            /// <summary>
            /// Works as an upsert keyed on RfcLabora: a new RFC adds an entry, and a known one only
            /// has its PorcentajeTiempo replaced. For example, Add("X", 40) then Add("X", 60)
            /// leaves one entry at 60.
            /// </summary>
            public void Add(string rfcLabora, decimal porcentajeTiempo)
            {
                var obj = this.Where(r => r.RfcLabora == rfcLabora).SingleOrDefault();

                if (obj == null)
                {
                    ReciboNominaInfo.SubContratacionInfo subContratacion = new SubContratacionInfo()
                    {
                        RfcLabora = rfcLabora,
                        PorcentajeTiempo = porcentajeTiempo
                    };

                    Add(subContratacion);
                }
                else
                {
                    obj.PorcentajeTiempo = porcentajeTiempo;
                }
            }
        }

        public class HorasExtraCollection : Collection<ReciboNominaInfo.HorasExtraInfo>
        {
            public void Add(int dias, int horasExtra, decimal importePagado)
            {
                // Every call appends a new entry with no duplicate check, so two calls with equal
                // values give two entries.
                ReciboNominaInfo.HorasExtraInfo horaExtra = new HorasExtraInfo()
                {
                    Dias = dias,
                    HorasExtra = horasExtra,
                    ImportePagado = importePagado
                };

                Add(horaExtra);
            }
        }
    }
}

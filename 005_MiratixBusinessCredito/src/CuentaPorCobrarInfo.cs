/*
 * Models a receivable document whose lines are the base document's Details. All of its totals are
 * worked out on each read from the lines not marked DELETED, and nothing is cached. Impuestos
 * groups the line taxes by tax and application type. ImpuestosTrasladados and ImpuestosRetenidos
 * sum the "T" and "R" groups, and Total combines them with SubTotal and Descuentos, rounded to the
 * currency's decimals. The constructor leaves the strings it sets empty and marks unset dates as
 * 1900-01-01, and CuentaPorCobrarItem is a flat row that holds totals as plain values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Business;
using Newtonsoft.Json;
namespace Miratix.Business.Credito
{
    /// <summary>
    /// OptOut: la API lee y escribe todos los miembros públicos (con OptIn, IdDeudor, Vencimiento o
    /// FechaDocumentoRef no llegaban del cliente y el documento no se podía guardar).
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CuentaPorCobrarInfo: DocumentInfo<CuentaPorCobrarDetail>
    {
        [Entity("Deudor", typeof(DeudorService), typeof(DeudorInfo))]
        public int IdDeudor {get;set;}
        public string CondicionesPago {get;set;}
        public int IdOrigen {get;set;}
        public int IdConcepto {get;set;}

        public DateTime Vencimiento {get;set;}

        /// <summary>
        /// String codes for the origin of a receivable; Conceptos below holds the numeric concept
        /// ids.
        /// </summary>
        public class OrigenCxC
        {
            public const string Venta = "V";
            public const string NotaCargo = "NC";
            public const string NotaCredito = "NA";
        }
        public class Conceptos
        {
            public const int Venta = 1;
            public const int NotaCargo = 2;
            public const int Abono = 3;
        }
        public string IdDocumentoRef {get;set;}
        public DateTime FechaDocumentoRef {get;set;}
        public string ReferenciaAlf {get;set;}
        public long ReferenciaNum {get;set;}
        public int IdDivisa {get;set;}
        public decimal TipoCambio {get;set;}
        public string Observaciones {get;set;}
        /// <summary>
        /// Internal setter without JsonProperty: the value is written to JSON but Json.NET does not
        /// set it when reading, so only code in this assembly changes it.
        /// </summary>
        public int NumPagos {get;internal set;}
        /// <summary>
        /// JsonProperty lets Json.NET use the internal setter, so these values are also read back
        /// from incoming JSON even though outside code cannot assign them.
        /// </summary>
        [JsonProperty]
        [Entity("Comprobante", typeof(ComprobanteFiscalService), typeof(ComprobanteFiscalInfo))]
        public string IdComprobanteTit {get;internal set;}
        [JsonProperty]
        public DateTime FechaComprobante {get;internal set;}
        [JsonProperty]
        public string IdCobranzaTit {get;internal set;}
        [JsonProperty]
        public DateTime FechaCobranza {get;internal set;}
        [JsonProperty]
        public string IdFactura {get;internal set;}
        [JsonProperty]
        public DateTime FechaFactura {get;internal set;}
        public int IdCFDSerie {get;set;}
        [JsonProperty]
        public long FolioFactura {get;internal set;}
        [JsonProperty]
        public Guid UUID {get;internal set;}
        [JsonProperty]
        public string Serie {get;internal set;}
        public string OrdenCompra {get;set;}
        public DateTime FechaOrdenCompra {get;set;}
        public string NumRemision { get; set; }
        public DateTime FechaRemision { get; set; }
        public DateTime FechaEntrega { get; set; }
        public string FormaPago { get;set;}

        public List <CuentaPorCobrarComprobanteRel> ComprobantesRelacionados {get;set;}
        [JsonProperty]
        public DivisaInfo Divisa {get;internal set;}
        [Details("Impuestos")]
        public List<ImpuestoResumenInfo> Impuestos
        {
            get
            {
                var impuestos = new List <ImpuestoResumenInfo>();
                // Turns each live detail into one row per tax it carries, keeping the detail so
                // its Cantidad stays with the tax, then groups the rows by tax identity and
                // application type; a detail with no taxes adds nothing.
                var query =
                    from c in
                        (
                            from c in
                            (
                                from c in
                                (from d in Details
                                    where d.State != "DELETED"
                                    select new {detail = d, impuestos = d.Impuestos}
                                )
                                from i in c.impuestos
                                select new
                                {
                                    d = c.detail,
                                    i = i
                                }
                            )
                            select new {k = new { c.i.Impuesto, c.i.TipoAplicacion, c.d.Cantidad, c.i.Importe}}
                        )
                        group c.k by new { IdImpuesto = c.k.Impuesto.Identity, c.k.TipoAplicacion }
                    into g
                    select new
                    {
                        g.Key.IdImpuesto, 
                        g.Key.TipoAplicacion,
                        Importe = g.Sum(x => x.Importe * x.Cantidad),
                        Details = g.ToList()
                    };
                // All rows in a group share the same tax identity, so the Impuesto object of the
                // first row stands for the whole group.
                foreach (var i in query)
                    impuestos.Add(
                        new ImpuestoResumenInfo
                        {
                            IdImpuesto = i.IdImpuesto,
                            Impuesto = i.Details.First().Impuesto,
                            TipoAplicacion = i.TipoAplicacion,
                            Importe = i.Importe
                        });
                return impuestos;
            }
        }
        public decimal SubTotal
        {
            get
            {
                // Sums price times quantity over every detail not marked DELETED, before discounts
                // and taxes; the result is zero when there are no such details.
                return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.PrecioUnitario);
            }
        }
        public decimal ImpuestosTrasladados
        {
            get
            {
                // Only groups with application type "T" count here, and only "R" in
                // ImpuestosRetenidos; groups with any other type stay out of Total.
                return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe);
            }
        }
        public decimal ImpuestosRetenidos
        {
            get
            {
                return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe);
            }
        }
        public decimal Descuentos
        {
            get
            {
                // Descuentos.Total counts per unit and is multiplied by the detail's Cantidad, the
                // same way the tax amounts are.
                return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.Descuentos.Total);
            }
        }
        public decimal Total
        {
            get
            {
                // Only this final sum is rounded. For example, SubTotal 100, Descuentos 10,
                // trasladados 14.4 and retenidos 0 give 104.4; with two decimals, 2.345 becomes
                // 2.35 because midpoints round away from zero. Divisa must be set, since its
                // Decimales drives the rounding.
                return decimal.Round( SubTotal - Descuentos + ImpuestosTrasladados - ImpuestosRetenidos, Divisa.Decimales, MidpointRounding.AwayFromZero);
            }
        }
        public decimal Saldo {get;internal set;}
        public CuentaPorCobrarInfo() : base()
        {
            CondicionesPago = string.Empty;
            IdDocumentoRef = string.Empty;
            IdCobranzaTit = string.Empty;
            ReferenciaAlf = string.Empty;
            ReferenciaNum = 0;
            FolioFactura = 0;
            Observaciones = string.Empty;
            IdComprobanteTit = string.Empty;
            OrdenCompra = string.Empty;
            // FechaAfectacion starts at the UTC time of construction.
            base.FechaAfectacion = DateTimeOffset.UtcNow;
            FechaFactura = new DateTime(1900,1,1);
            FechaComprobante = new DateTime(1900,1,1);
            Vencimiento = new DateTime(1900,1,1);
            IdOrigen = 1;
            ComprobantesRelacionados = new List<CuentaPorCobrarComprobanteRel>();
            Divisa = new DivisaInfo();
            FormaPago = string.Empty;
        }
    }

    /// <summary>
    /// Flat list row for a receivable whose totals are plain stored values, so nothing is
    /// recomputed from details; the constructor sets six text fields to empty, leaving id and
    /// Nombre null.
    /// </summary>
    public class CuentaPorCobrarItem
    {
        public string id { get; set; }
        public DateTime fecha {get; set; }
        public int IdDeudor {get; set; }
        public string CondicionesPago {get; set; }
        public decimal Subtotal {get; set; }
        public decimal Descuentos {get; set; }
        public decimal ImpuestosTrasladados {get; set; }
        public decimal ImpuestosRetenidos {get; set; }
        public decimal Total {get; set; }
        public decimal Saldo {get; set; }
        public int IdContribuyente {get; set; }
        public string Serie {get; set; }

        public string Contribuyente { get; set; }

        public string Origen {get; set; }

        public string CodigoDeudor { get; set; }

        public string Deudor { get; set; }

        public bool Sel{get; set;}

        public string Nombre{get; set;}

        public CuentaPorCobrarItem()
        {
            CondicionesPago = string.Empty;
            Serie = string.Empty;
            Contribuyente = string.Empty;
            Origen = string.Empty;
            CodigoDeudor = string.Empty;
            Deudor = string.Empty;
        }
    }
}

/*
 * Models a purchase reception as a document of RecepcionDetail lines, with links to the order,
 * receipt, payable and fiscal voucher, plus supplier and currency data. Amounts are never stored
 * but derived on each read: Subtotal and Descuentos sum the lines not marked DELETED, and
 * Impuestos groups those lines' taxes. The two tax totals filter that summary, and Total combines
 * everything, rounded to the currency's decimals. RecepcionServicioDetail is a line variant that
 * carries a service.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

#endregion

namespace Miratix.Business.Compras
{
    /// <summary>
    ///     Information class for the business entity "Recepcion".
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class RecepcionInfo : DocumentInfo<RecepcionDetail>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RecepcionInfo" /> class.
        /// </summary>
        public RecepcionInfo()
        {
            // Identifiers start empty rather than null and dates start at fixed placeholder
            // values, so a new instance has no null links before they are filled in.
            IdOrdenTit = string.Empty;
            FechaOrden = new DateTime(2001,1,1);
            IdRecepcionSinOC = string.Empty;
            FechaRecepcionSinOC = new DateTime(1901, 1, 1);
            IdEntrada = string.Empty;
            FechaEntrada = new DateTime(1901,1,1);
            IdCuentaPorPagarTit = string.Empty;
            FechaCuentaPorPagar = new DateTime(1901,1,1);
            IdComprobante= string.Empty;
            FechaComprobante = new DateTime(1901,1,1);

            // Creating Divisa here keeps Total and Impuestos, which read Divisa.Decimales, from
            // hitting a null reference on a fresh instance.
            Proveedor = new ProveedorInfo();
            Divisa = new DivisaInfo();

        }
        [EntityAttribute("Central de compras", typeof(CentralService), typeof(CentralInfo))]
        public int IdCentralCompras { get; set; }
        public int IdCentroRecepcion { get; set; }

        [EntityAttribute("Proveedor", typeof(ProveedorService), typeof(ProveedorInfo))]
        public int IdProveedor { get; set; }
        public string IdOrdenTit { get; set; }
        public DateTime FechaOrden { get; set; }
        public int IdOperacionTipo { get; set; }
        public string IdRecepcionSinOC { get; set; }
        public DateTime FechaRecepcionSinOC { get; set; }
        public string IdEntrada { get; set; }
        public DateTime FechaEntrada { get; set; }
        public string IdCuentaPorPagarTit { get; set; }
        public DateTime FechaCuentaPorPagar { get; set; }
        [EntityAttribute("Comprobante", typeof(ComprobanteFiscalService), typeof(ComprobanteFiscalInfo))]
        public string IdComprobante { get; set; }
        public DateTime FechaComprobante { get; set; }
        public string UUID { get; set; }
        public string Serie { get; set; }
        public long Folio { get; set; }

        public int IdDivisa { get; set; }
        /// <summary>
        /// Because the setter is internal, this attribute is what lets Json.NET assign the value
        /// when deserializing.
        /// </summary>
        [JsonProperty] public DivisaInfo Divisa { get; internal set; }
        public ProveedorInfo Proveedor { get; internal set; }
        [JsonProperty] public string CentroRecepcion { get; internal set; }

        public decimal TipoCambio { get; set; }

        [MeasureAttribute("Sub total")]
        public decimal Subtotal
        {
            // This sum is not rounded: a line with Cantidad 2 and CostoUnitario 10.5 adds 21.
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad*d.CostoUnitario); }
        }

        [MeasureAttribute("Impuestos trasladados")]
        public decimal ImpuestosTrasladados
        {
            get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); }
        }

        [MeasureAttribute("Impuestos retenidos")]
        public decimal ImpuestosRetenidos
        {
            get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); }
        }

        [MeasureAttribute("Descuentos")]
        public decimal Descuentos
        {
            // Each line's Descuentos.Total is multiplied by its Cantidad, the same way Subtotal
            // scales CostoUnitario.
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad*d.Descuentos.Total); }
        }

        [MeasureAttribute("Flete")]
        public decimal Flete { get; set; }

        [MeasureAttribute("Total")]
        public decimal Total
        {
            // Each part is recomputed on every read, so Impuestos is built twice per call. For
            // example, Subtotal 100, Descuentos 10, trasladados 14.4 and retenidos 0 give 104.40
            // with two decimals.
            get { return decimal.Round(Subtotal - Descuentos + ImpuestosTrasladados - ImpuestosRetenidos, Divisa.Decimales, MidpointRounding.AwayFromZero); }
        }

        /// <summary>
        /// A new list is built on every read, so edits to the returned list are not kept on the
        /// document.
        /// </summary>
        public List<ImpuestoResumenInfo> Impuestos
        {
            get
            {
                List<ImpuestoResumenInfo> Resumen = new List<ImpuestoResumenInfo>();
                // Taxes are grouped by tax identity and application type, so each tax appears once
                // for transferred and once for withheld use. Deleted lines are left out here,
                // as in Subtotal and Descuentos.
                var firGroup = from c in Details.Where(d => d.State != "DELETED").SelectMany(d => d.Impuestos, (d, i) => new {d, i})
                               let k = new { c.i.Impuesto, c.i.TipoAplicacion, c.d.Cantidad, c.i.Importe }
                               group k by new { IdImpuesto = k.Impuesto.Identity, k.TipoAplicacion } into g
                               select new
                               {
                                   g.Key.IdImpuesto,
                                   g.Key.TipoAplicacion,
                                   Importe = g.Sum(x => decimal.Round(x.Importe * x.Cantidad, Divisa.Decimales, MidpointRounding.AwayFromZero)),
                                   Hijos = g.ToList()
                               };
                foreach (var f in firGroup)
                {
                    ImpuestoResumenInfo r = new ImpuestoResumenInfo();
                    r.IdImpuesto = f.IdImpuesto;
                    // All children share the grouped tax identity, so the first one's Impuesto
                    // object stands for the whole group.
                    r.Impuesto = f.Hijos.First().Impuesto;
                    r.TipoAplicacion = f.TipoAplicacion;
                    r.Importe = f.Importe;
                    Resumen.Add(r);
                }
                return Resumen;
            }
        }


    }

    /// <summary>
    /// The constructor makes sure Servicio is not null on a new line.
    /// </summary>
    public class RecepcionServicioDetail : RecepcionDetail
    {
        [JsonProperty] public ServicioInfo Servicio { get; set; }

        public RecepcionServicioDetail()
        {
            Servicio = new ServicioInfo();
        }
    }

}

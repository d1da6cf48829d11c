/*
 * Models a return document whose amounts are all derived on read from its detail lines. Lines
 * whose State is "DELETED" are skipped, and per-unit prices, discounts and taxes are multiplied by
 * Cantidad. Taxes are grouped into a summary that feeds the transferred and withheld totals. Total
 * combines those sums and rounds with Divisa.Decimales, so Divisa must carry a usable Decimales
 * before any total is read.
 */
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Miratix.Business.Inventario;
using Miratix.Kernel.Business;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Miratix.Business.Ventas
{
    /// <summary>
    /// OptOut serializes every public property unless excluded, so the computed totals and the
    /// Impuestos summary are written out too.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class DevolucionInfo : DocumentInfo<DevolucionDetail>
    {
        /// <summary>
        /// Unrounded gross amount, e.g. lines of 2 × 50 and 1 × 30 give 130, with discounts and
        /// taxes kept apart.
        /// </summary>
        public decimal SubTotal {
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.PrecioUnitario); }
        }
        /// <summary>
        /// Transferred taxes are summary entries tagged "T" and withheld ones below are tagged "R",
        /// both added from already rounded per-line amounts.
        /// </summary>
        public decimal ImpuestosTrasladados {
            get { return Impuestos.Where(i => i.TipoAplicacion == "T").Sum(i => i.Importe); }
        }
        public decimal ImpuestosRetenidos {
            get { return Impuestos.Where(i => i.TipoAplicacion == "R").Sum(i => i.Importe); }
        }
        /// <summary>
        /// Descuentos.Total is per unit and scaled by Cantidad, e.g. 3 units with 2.50 off each
        /// give 7.50.
        /// </summary>
        public decimal Descuentos {
            get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.Descuentos.Total); }
        }
        public decimal Flete { get; set; }
        /// <summary>
        /// Only these four sums enter here, rounded away from zero, e.g. a subtotal of 100.005 with
        /// nothing else becomes 100.01 at two decimals; Decimal.Round throws if Decimales lies
        /// outside 0 to 28.
        /// </summary>
        public decimal Total {
            get { return Decimal.Round(SubTotal - Descuentos + ImpuestosTrasladados - ImpuestosRetenidos, Divisa.Decimales, MidpointRounding.AwayFromZero); }
        }
        public int IdAlmacen { get; set; }
        public string IdVenta { get; set; }
        public string IdEntrada { get; set; }
        public DateTime FechaVenta { get; set; }
        public DateTime FechaEntrada { get; set; }
        public string IdNotaCargo { get; set; }
        public DateTime FechaNotaCargo { get; set; }        
        public int IdUnidadNegocio { get; set; }
        public string IdReferencia { get; set; }
        public int IdCliente { get; set; }
        public string Observaciones { get; set; }
        public string OrdenCompra { get; set; }
        /// <summary>
        /// Rebuilt on every read, so each access of the totals regroups all details. As in
        /// SubTotal, deleted lines are left out here.
        /// </summary>
        public List<ImpuestoResumenInfo> Impuestos {
            get {
                List<ImpuestoResumenInfo> l_ImpuestosResumen = new List<ImpuestoResumenInfo>();
                // Pairs each non-deleted line with each of its taxes, so a line with no taxes adds
                // nothing and no details give an empty list.
                var l_Impuestos = from x in
                                        (from d in this.Details.Where(d => d.State != "DELETED")
                                         from i in d.Impuestos
                                         select new
                                         {
                                             d,
                                             i
                                         })
                                  select new
                                   {
                                       Key = new { IdImpuesto = x.i.Impuesto.Identity, x.i.TipoAplicacion },
                                       x.i.Impuesto,
                                       x.d.Cantidad,
                                       Importe = x.i.Importe
                                  };

                // Keying on identity and TipoAplicacion keeps a tax used as both "T" and "R" in
                // two entries. Each line is rounded before summing, e.g. two lines of 1 × 0.125 at
                // two decimals give 0.26, not 0.25.
                var l_ImpGroup = from ig in
                                     (from l in l_Impuestos
                                      group l by l.Key into g
                                      select new
                                       {
                                           g,
                                           g.Key,
                                           Sum = g.Sum(x => Decimal.Round(x.Importe * x.Cantidad, Divisa.Decimales, MidpointRounding.AwayFromZero))
                                       })
                                 select ig;
                            

                foreach (var g in l_ImpGroup) {
                    ImpuestoResumenInfo l_ImpuestoResumen = new ImpuestoResumenInfo();
                    l_ImpuestoResumen.IdImpuesto = g.Key.IdImpuesto;
                    l_ImpuestoResumen.Impuesto = g.g.First().Impuesto;
                    l_ImpuestoResumen.TipoAplicacion = g.Key.TipoAplicacion;
                    l_ImpuestoResumen.Importe = g.Sum;

                    l_ImpuestosResumen.Add(l_ImpuestoResumen);
                }

                return l_ImpuestosResumen;
            }
        }
        /// <summary>
        /// JsonProperty lets Json.NET fill these internal setters when deserializing.
        /// </summary>
        [JsonProperty]
        public AlmacenInfo Almacen { get; internal set; }
        [JsonProperty]
        public UnidadNegocioInfo UnidadNegocio { get; internal set; }        
        [JsonProperty]
        public DivisaInfo Divisa { get; internal set; }
        [JsonProperty]
        public ClienteInfo Cliente { get; internal set; }                
        public int IdDivisa { get; set; }
        public decimal TipoCambio { get; set; }

        /// <summary>
        /// Ids and texts start empty rather than null, and Almacen, UnidadNegocio and Divisa start
        /// as new objects; Cliente is left unset here.
        /// </summary>
        public DevolucionInfo()
        {
            this.IdVenta = String.Empty;
            this.IdReferencia = String.Empty;
            this.Observaciones = String.Empty;
            this.OrdenCompra = String.Empty;
            this.IdEntrada = String.Empty;
            this.IdNotaCargo = String.Empty;
            this.FechaEntrada = DateTime.Parse("1900 - 01 - 01");
            this.FechaNotaCargo = DateTime.Parse("1900 - 01 - 01");
            this.Almacen = new AlmacenInfo();
            this.UnidadNegocio = new UnidadNegocioInfo();
            this.Divisa = new DivisaInfo();
        }
    }
}

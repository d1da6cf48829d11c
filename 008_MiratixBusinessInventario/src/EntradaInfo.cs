/*
 * Defines the data of an inventory entry document: EntradaInfo is the header, with warehouse,
 * concept, reference, cutoff ids and totals, and EntradaDetail is each line, with article,
 * quantity, unit, costs, lot, serial and location. Properties with internal setters carry
 * JsonProperty, so Json.NET can still restore them through the non-public setter while other
 * assemblies can only read them. Both constructors fill nested objects, and the header constructor
 * also fills strings and dates, so a new document has no null members.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Inventario
{
    public class EntradaDetail : DocumentDetail
    {
        public int IdArticuloStock { get; set; }

        public decimal Cantidad { get; set; }

        public int IdUnidadMedida { get; set; }

        public decimal CostoUnitario { get; set; }

        public decimal CostoEstandar { get; set; }

        public decimal Flete { get; set; }

        public int IdLote { get; set; }

        public string NumeroSerie { get; set; }

        public DateTimeOffset FechaCaducidad { get; set; }

        public int IdUbicacion { get; set; }

        [JsonProperty]
        public ArticuloStockInfo ArticuloStock { get; internal set; }

        [JsonProperty]
        public UnidadMedidaInfo UnidadMedida { get; internal set; }

        [JsonProperty]
        public StockItem Stock { get; internal set; }

        /// <summary>
        /// The nested info objects start as empty instances so callers can read their members on a
        /// fresh line without null checks. FechaCaducidad is not set here and stays at
        /// default(DateTimeOffset).
        /// </summary>
        public EntradaDetail()
        {
            UnidadMedida = new UnidadMedidaInfo();
            Stock = new StockItem();
            ArticuloStock = new ArticuloStockInfo();
        }
    }

    public class EntradaInfo : DocumentInfo<EntradaDetail>
    {
        public int IdAlmacen { get; set; }

        public int IdConcepto { get; set; }

        [JsonProperty]
        public DateTimeOffset HoraMovimiento { get; internal set; }

        [JsonProperty]
        public DateTimeOffset HoraApartado { get; internal set; }

        [JsonProperty]
        public DateTimeOffset HoraCarga { get; internal set; }

        [JsonProperty]
        public DateTimeOffset HoraAplicado { get; internal set; }

        /// <summary>
        /// Only this assembly can assign the totals. Nothing in this class derives them from
        /// Details, so they hold whatever value was last assigned or deserialized.
        /// </summary>
        [JsonProperty]
        public decimal TotalCantidad { get; internal set; }

        [JsonProperty]
        public decimal TotalCosto { get; internal set; }

        public decimal Flete { get; set; }

        public string Referencia { get; set; }

        public string IdTraspaso { get; set; }

        public DateTime FechaTraspaso { get; set; }

        public DateTime FechaReferencia { get; set; }

        public int IdLote { get; set; }

        /// <summary>
        /// Each IdCorte* stage id stays Guid.Empty until code inside this assembly assigns it, or
        /// until Json.NET restores it through the internal setter.
        /// </summary>
        [JsonProperty]
        public Guid IdCorteCaptura { get; internal set; }

        [JsonProperty]
        public Guid IdCorteApartado { get; internal set; }

        [JsonProperty]
        public Guid IdCorteMovimiento { get; internal set; }

        [JsonProperty]
        public Guid IdCorteCarga { get; internal set; }

        [JsonProperty]
        public Guid IdCorteAplicado { get; internal set; }

        public string Observaciones { get; set; }

        [JsonProperty]
        public string EstatusInventario { get; internal set; }

        [JsonProperty]
        public AlmacenInfo Almacen { get; internal set; }

        /// <summary>
        /// Text members start empty and both reference and transfer dates start at the same fixed
        /// early date, so no string or nested object is null. The Hora* times, totals and cutoff
        /// Guids keep their type defaults.
        /// </summary>
        public EntradaInfo()
        {
            Referencia = String.Empty;
            FechaReferencia = new DateTime(1900, 1, 1);
            FechaTraspaso = new DateTime(1900, 1, 1);
            Observaciones = String.Empty;
            EstatusInventario = String.Empty;
            Almacen = new AlmacenInfo();
            IdTraspaso = String.Empty;
        }
    }
}

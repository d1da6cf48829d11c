/*
 * Defines the data of an inventory exit document: a SalidaInfo header over SalidaDetail lines that
 * also satisfy ILoteDetail for lot handling. The header mirrors the entry header. The difference
 * is that TotalCosto is not stored: it is recomputed from the live details each time it is read.
 * Unit cost can be set only inside this assembly, and JsonProperty lets Json.NET restore it.
 */
using System;
using System.Linq;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Inventario
{
    public class SalidaInfo : DocumentInfo<SalidaDetail>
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

        [JsonProperty]
        public decimal TotalCantidad { get; internal set; }

        [JsonProperty]
        public decimal TotalCosto { get { return Details.Where(d => d.State != "DELETED").Sum(d => d.Cantidad * d.CostoUnitario); } }

        public decimal Flete { get; set; }

        public string Referencia { get; set; }

        public string IdTraspaso { get; set; }

        public DateTime FechaTraspaso { get; set; }

        public DateTime FechaReferencia { get; set; }

        public int IdLote { get; set; }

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
        /// Strings start empty, both dates start at a fixed early date, and Almacen is an empty
        /// instance, so serialized or displayed headers have no nulls.
        /// </summary>
        public SalidaInfo()
        {
            Referencia = string.Empty;
            FechaReferencia = new DateTime(1900, 1, 1);
            FechaTraspaso = new DateTime(1900, 1, 1);
            IdTraspaso = string.Empty;
            Observaciones = string.Empty;
            EstatusInventario = string.Empty;
            Almacen = new AlmacenInfo();
        }
    }

    public class SalidaDetail : DocumentDetail, ILoteDetail
    {
        /// <summary>
        /// The Entity attribute links IdArticuloStock to the ArticuloStock entity through
        /// ArticuloStockService and ArticuloStockInfo.
        /// </summary>
        [Entity("ArticuloStock", typeof(ArticuloStockService), typeof(ArticuloStockInfo))]
        public int IdArticuloStock { get; set; }

        public decimal Cantidad { get; set; }

        public int IdUnidadMedida { get; set; }

        /// <summary>
        /// Only this assembly can assign costs. CostoUnitario has JsonProperty, so Json.NET
        /// restores it. CostoEstandar lacks the attribute, so Json.NET writes it out but leaves it
        /// unset when reading.
        /// </summary>
        [JsonProperty]
        public decimal CostoUnitario { get; internal set; }

        public decimal CostoEstandar { get; internal set; }

        public decimal Flete { get; set; }

        public int IdLote { get; set; }

        public string NumeroSerie { get; set; }

        public DateTimeOffset FechaCaducidad { get; set; }

        public int IdUbicacion { get; set; }

        public ArticuloStockInfo ArticuloStock { get; set; }

        public UnidadMedidaInfo UnidadMedida { get; set; }

        [JsonProperty]
        public StockItem Stock { get; set; }

        /// <summary>
        /// Besides the empty nested objects, this sets FechaCaducidad to a fixed early date and
        /// NumeroSerie to empty, so the lot and serial values exposed through ILoteDetail are never
        /// null on a new line.
        /// </summary>
        public SalidaDetail()
        {
            UnidadMedida = new UnidadMedidaInfo();
            Stock = new StockItem();
            ArticuloStock = new ArticuloStockInfo();
            FechaCaducidad= new DateTime(1900, 1, 1);
            NumeroSerie = string.Empty;
        }
    }
}

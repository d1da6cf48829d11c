/*
 * Defines the data of a warehouse transfer: a TraspasoInfo header with origin and destination
 * warehouses, the ids of its paired IN and OUT movements, stage times, cutoff ids and totals, over
 * TraspasoDetail lines. The lines expose sent and received quantities and meet ILoteDetail by
 * mapping its members onto CantidadEnviada and NumSerie. OptOut serialization puts every public
 * property on the wire.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Inventario
{
    public class TraspasoDetail : DocumentDetail, ILoteDetail
    {
        public int IdArticuloStock { get; set; }
        public decimal CantidadEnviada { get; set; }

        public decimal CantidadRecibida { get; set; }

        /// <summary>
        /// The interface's Cantidad reads and writes CantidadEnviada. CantidadRecibida is reachable
        /// only through its own property.
        /// </summary>
        decimal ILoteDetail.Cantidad { get => CantidadEnviada; set => CantidadEnviada = value; }

        public int IdUnidadMedida { get; set; }

        public decimal CostoUnitario { get; set; }

        public decimal Flete { get; set; }

        public int IdLote { get; set; }

        public string NumSerie { get; set; }

        /// <summary>
        /// Through ILoteDetail, NumeroSerie reads and writes NumSerie.
        /// </summary>
        string ILoteDetail.NumeroSerie { get => NumSerie; set => NumSerie = value; }


        public DateTime FechaCaducidad { get; set; }

        public int IdUbicacion { get; set; }

        public ArticuloStockInfo ArticuloStock { get; set; }

        public UnidadMedidaInfo UnidadMedida { get; set; }

        public StockItem Stock { get; set; }

        /// <summary>
        /// The constructor fills the nested objects, an empty NumSerie and a fixed early
        /// FechaCaducidad, so a new line has no null members.
        /// </summary>
        public TraspasoDetail()
        {
            ArticuloStock = new ArticuloStockInfo();
            UnidadMedida = new UnidadMedidaInfo();
            Stock = new StockItem();
            NumSerie = String.Empty;
            FechaCaducidad = new DateTime(1900, 1, 1);
        }
    }

    /// <summary>
    /// OptOut serialization writes every public property, including the read-only warehouse
    /// wrappers, without needing JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TraspasoInfo : DocumentInfo<TraspasoDetail>
    {
        #region Propiedades públicas
        /// <summary>
        /// These stage times are DateTime rather than the DateTimeOffset used on entries and exits.
        /// The constructor leaves them at default(DateTime).
        /// </summary>
        public DateTime HoraMovto { get; internal set; }
        public DateTime HoraApartado { get; internal set; }
        public DateTime HoraCarga { get; internal set; }
        public DateTime HoraAplicado { get; internal set; }
        public int IdConcepto { get; set; }
        public int IdAlmacenOrigen { get; set; }
        public int IdAlmacenDestino { get; set; }
        /// <summary>
        /// IdMovimientoIN and IdMovimientoOUT are strings that start empty. Only this assembly can
        /// assign them.
        /// </summary>
        public string IdMovimientoIN { get; internal set; }
        public string IdMovimientoOUT { get; internal set; }
        public decimal TotalCantidad { get; internal set; }
        public decimal TotalCosto { get; internal set; }
        public decimal Flete { get; set; }
        public string Referencia { get; set; }
        public string IdCorteCaptura { get; internal set; }
        public string IdCorteApartado { get; internal set; }
        public string IdCorteMovto { get; internal set; }
        public string IdCorteCarga { get; internal set; }
        public string IdCorteAplicado { get; internal set; }
        public string Observaciones { get; set; }
        #endregion
        /// <summary>
        /// Internal fields back read-only warehouse properties. The constructor gives both fields
        /// empty instances, so readers never see null.
        /// </summary>
        internal AlmacenInfo _AlmacenOrigen;
        public AlmacenInfo AlmacenOrigen { get { return _AlmacenOrigen; } }
        internal AlmacenInfo _AlmacenDestino;
        public AlmacenInfo AlmacenDestino { get { return _AlmacenDestino; } }
        /// <summary>
        /// Every string member except IdConcepto-related ints starts empty, and the numeric, date
        /// and time members keep their defaults.
        /// </summary>
        public TraspasoInfo()
        {
            IdMovimientoIN = String.Empty;
            IdMovimientoOUT = String.Empty;
            Referencia = String.Empty;
            IdCorteCaptura = String.Empty;
            IdCorteApartado = String.Empty;
            IdCorteMovto = String.Empty;
            IdCorteCarga = String.Empty;
            IdCorteAplicado = String.Empty;
            Observaciones = String.Empty;
            _AlmacenOrigen = new AlmacenInfo();
            _AlmacenDestino = new AlmacenInfo();
        }
    }
}

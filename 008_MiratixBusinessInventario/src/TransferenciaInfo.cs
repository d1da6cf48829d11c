/*
 * Defines the data of a branch transfer: a TransferenciaInfo header with origin warehouse,
 * destination branch and warehouse, send and receive dates and cutoffs, over TransferenciaDetail
 * lines that track sent and received quantities. Lines satisfy ILoteDetail by mapping its members
 * onto their own differently named properties. Related warehouse and branch objects sit in
 * internal fields behind read-only properties, so only this assembly can replace them.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Inventario
{
    public class TransferenciaDetail : DocumentDetail, ILoteDetail
    {
        public int IdArticuloStock { get; set; }

        public decimal CantidadEnviada { get; set; }

        public decimal CantidadRecibida { get; set; }

        /// <summary>
        /// This explicit implementation maps the interface's Cantidad onto CantidadEnviada. Lot
        /// code that reads or writes Cantidad therefore works on the sent quantity and never
        /// touches CantidadRecibida.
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
        /// Nested objects start empty, NumSerie starts empty and FechaCaducidad starts at a fixed
        /// early date, so interface consumers never get a null serial.
        /// </summary>
        public TransferenciaDetail()
        {
            ArticuloStock = new ArticuloStockInfo();
            UnidadMedida = new UnidadMedidaInfo();
            Stock = new StockItem();
            NumSerie = String.Empty;
            FechaCaducidad = new DateTime(1900,1,1);
        }
    }

    /// <summary>
    /// OptOut serialization includes every public property without needing JsonProperty, including
    /// the read-only AlmacenOrigen, SucursalDestino and AlmacenDestino. The internal fields are not
    /// serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class TransferenciaInfo : DocumentInfo<TransferenciaDetail>
    {
        public int IdAlmacenOrigen { get; set; }
        public int IdSucursalDestino { get; set; }
        public int IdAlmacenDestino { get; set; }
        public string IdTraspasoTit { get; internal set; }
        public decimal TotalCantidad { get; internal set; }
        public decimal Flete { get; set; }
        public string Referencia { get; set; }
        public DateTime FechaEnvio { get; internal set; }
        public DateTime FechaRecepcion { get; internal set; }
        /// <summary>
        /// Here the cutoff ids are strings that start empty, unlike the Guid cutoff ids on entry
        /// and exit headers.
        /// </summary>
        public string IdCorteOrigen { get; internal set; }
        public string IdCorteDestino { get; internal set; }
        public string Observaciones { get; set; }
        /// <summary>
        /// Each internal field backs a read-only property, so this assembly can swap the related
        /// object while callers can only read it. The constructor gives all three fields an empty
        /// instance.
        /// </summary>
        internal AlmacenInfo _AlmacenOrigen;
        public AlmacenInfo AlmacenOrigen { get { return _AlmacenOrigen; } }
        internal Kernel.Security.SucursalInfo _SucursalDestino;
        public Kernel.Security.SucursalInfo SucursalDestino { get { return _SucursalDestino; } }
        internal AlmacenInfo _AlmacenDestino;
        public AlmacenInfo AlmacenDestino { get { return _AlmacenDestino; } }

        public TransferenciaInfo()
        {
            IdTraspasoTit = String.Empty;
            Referencia = String.Empty;
            IdCorteOrigen = String.Empty;
            IdCorteDestino = String.Empty;
            Observaciones = String.Empty;
            _AlmacenOrigen = new AlmacenInfo();
            _AlmacenDestino = new AlmacenInfo();
            _SucursalDestino = new Kernel.Security.SucursalInfo();
        }
    }
}

/*
 * Plain data holders for orders with no logic beyond constructor defaults. PedidoInfo is the
 * central record: header fields, a list of PedidoDetInfo lines, a list of PedidoDistribuidorInfo
 * entries and an optional PedidoDorrivanInfo. TransaccionDorrivan and VentaDorrivan each wrap a
 * list of PedidoInfo with their own settings. Constructors create every list empty, so callers can
 * add items without null checks.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using Miratix.Kernel.Business;

namespace FensaLin.Custom.Dorrivan
{
    public class PedidoInfo
    {
        public string IdDocumento { get; set; }
        public DateTime Fecha { get; set; }
        public string CodigoCliente { get; set; }
        /// <summary>
        /// Cliente and CodigoCliente are set independently, and nothing here keeps them consistent.
        /// </summary>
        public CatalogInfo Cliente { get; set; }
        public string CondicionesPago { get; set; }
        public string OrdenCompra { get; set; }
        public DateTime FechaOrdenCompra { get; set; }
        public DateTime FechaEntrega { get; set; }
        public DateTime FechaCobro { get; set; }
        public List<PedidoDetInfo> Detalles { get; set; }
        public List<PedidoDistribuidorInfo> Comprobantes { get; set; }
        public string Preventa { get; set; }
        public string Reparto { get; set; }

        /// <summary>
        /// The constructor does not create this, so it stays null until a caller assigns it.
        /// </summary>
        public PedidoDorrivanInfo PedidoDorrivan { get; set; }

        public PedidoInfo()
        {
            this.Detalles = new List<PedidoDetInfo>();
            this.Comprobantes = new List<PedidoDistribuidorInfo>();
            // DateTime.Now.Date takes the local clock and drops the time. An object built at 15:40
            // gets midnight of that same day. The other DateTime properties stay at
            // DateTime.MinValue.
            this.FechaCobro = DateTime.Now.Date;
        }
    }

    /// <summary>
    /// Pedidos starts as an empty list. IdTransaccion stays 0 until it is set.
    /// </summary>
    public class TransaccionDorrivan
    {

        public int IdTransaccion { get; set; }
        public List<PedidoInfo> Pedidos { get; set; }

        public TransaccionDorrivan ()
	    {
            this.Pedidos = new List<PedidoInfo>();
	    }
    }

    /// <summary>
    /// Origen starts as an empty string rather than null. The three integer ids default to 0, and
    /// Regenerar and Sincrono default to false.
    /// </summary>
    public class VentaDorrivan
    {

        public int IdCaja { get; set; }
        public int IdCFDSerie { get; set; }
        public int IdSucursal { get; set; }
        public string Origen { get; set; }
        public bool Regenerar { get; set; }
        public bool Sincrono { get; set; }
        public List<PedidoInfo> Pedidos { get; set; }

        public VentaDorrivan()
        {
            this.Origen = string.Empty;
            this.Pedidos = new List<PedidoInfo>();
        }
    }

    /// <summary>
    /// With no constructor, the strings start null, the decimals 0, Porcentaje false and
    /// FechaPedido DateTime.MinValue. Nothing in the class ties ImporteDescPorc to the Porcentaje
    /// flag.
    /// </summary>
    public class PedidoDescuentoInfo
    {
        public string IdPedidoTit { get; set; }
        public DateTime FechaPedido { get; set; }
        public decimal Total { get; set; }
        public decimal ImporteDescPorc { get; set; }
        public decimal Cantidad { get; set; }
        public bool Porcentaje { get; set; }
        public string Origen { get; set; }
    }

    /// <summary>
    /// Only the four string properties get defaults (empty strings); every decimal and
    /// IdUnidadMedida start at 0. The class stores amounts exactly as given: Cantidad is not
    /// derived from CantidadPTA, CantidadREC or CantidadCAR, and no Monto field is computed from
    /// its Porc counterpart.
    /// </summary>
    public class PedidoDetInfo
    {
        public string CodigoItem { get; set; }
        public string DescripcionItem { get; set; }
        public decimal CantidadPTA { get; set; }
        public decimal CantidadREC { get; set; }
        public decimal CantidadCAR { get; set; }
        public decimal Cantidad { get; set; }
        public decimal PrecioUnitario { get; set; }
        public decimal PorcDescuento1 { get; set; }
        public decimal PorcDescuento2 { get; set; }
        public decimal PorcDescuento3 { get; set; }
        public decimal PorcDescuento4 { get; set; }
        public decimal PorcDescuento5 { get; set; }
        public decimal MontoDesc1 { get; set; }
        public decimal MontoDesc2 { get; set; }
        public decimal MontoDesc3 { get; set; }
        public decimal MontoDesc4 { get; set; }
        public decimal MontoDesc5 { get; set; }
        public decimal PorcImpV1 { get; set; }
        public decimal PorcImpV2 { get; set; }
        public decimal MontoImpV1 { get; set; }
        public decimal MontoImpV2 { get; set; }
        public decimal MontoIEPS { get; set; }
        public decimal PrecioGenerico { get; set; }
        public decimal Litros { get; set; }
        public string CategoriaFiscal { get; set; }
        public string EAN { get; set; }
        public int IdUnidadMedida { get; set; }

        public PedidoDetInfo()
        { 
            this.CodigoItem = string.Empty;
            this.DescripcionItem = string.Empty;
            this.CategoriaFiscal = string.Empty;
            this.EAN = string.Empty;
        }
    }

    public class PedidoDistribuidorInfo
    {
        public string IdComprobanteOnili { get; set; }
        public DateTime FechaComprobante { get; set; }

        public PedidoDistribuidorInfo()
        { 
            this.IdComprobanteOnili = string.Empty;
            // new DateTime() is DateTime.MinValue, the same value the property would hold anyway.
            this.FechaComprobante = new DateTime();
        }
    }

    /// <summary>
    /// Every string here starts empty except IdComprobante, which stays null. FechaPedido and
    /// FechaDocumento are not assigned, yet they also equal DateTime.MinValue, like the three dates
    /// set explicitly. Timbrado starts false.
    /// </summary>
    public class PedidoDorrivanInfo
    {
        public string IdPedidoTit { get; set; }
        public DateTime FechaPedido { get; set; }
        public string IdDocumento { get; set; }
        public DateTime FechaDocumento { get; set; }
        public bool Timbrado { get; set; }
        public string Error { get; set; }
        public string Origen { get; set; }
        public string Preventa { get; set; }
        public string Reparto { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime HoraTimbrado { get; set; }
        public string IdComprobante { get; set; }
        public DateTime FechaComprobante { get; set; }

        public PedidoDorrivanInfo()
        {
            this.IdPedidoTit = string.Empty;
            this.IdDocumento = string.Empty;
            this.Error = string.Empty;
            this.Origen = string.Empty;
            this.Preventa = string.Empty;
            this.Reparto = string.Empty;
            this.CreateDate = new DateTime();
            this.HoraTimbrado = new DateTime();
            this.FechaComprobante = new DateTime();
        }
    }
}

/*
 * Holds a voucher-type definition that Json.NET serializes with every public member included. It
 * covers validity settings, credit and discount flags, box limits and three dates. It also has
 * per-weekday flags, restriction switches and a counting type. Six lists of trackable entries
 * scope the voucher to extensions, cells, clients, sales structures, products and routes. The
 * constructor gives every member a value, so a new instance carries no null strings, objects or
 * lists. The small classes below it are the entry types for those lists.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class ValeTipoInfo : CatalogInfo
    {

        #region Constructors

        public ValeTipoInfo()
        {
            Nombre = string.Empty;
            TipoVigencia = string.Empty;
            // These numeric and boolean assignments match the C# defaults, so removing them would
            // not change what a new instance holds.
            ProrrogasPermitidas = 0;
            DiasVigencia = 0;
            RespetarCredito = false;
            RespetarDescuento = false;
            CapturaRuta = false;
            PagosParcial = false;
            CajasMinimo = 0.00M;
            CajasMaximo = 0.00M;
            // Without these lines the three dates would be DateTime.MinValue. A new instance
            // instead carries the fixed value set here, which is what readers compare against.
            FechaInicio = new DateTime(1900, 1, 1);
            FechaFin = new DateTime(1900, 1, 1);
            FechaVigencia = new DateTime(1900, 1, 1);

            //Por dia
            RestriccionDia = false;
            // All seven day flags start false next to RestriccionDia. Nothing in this class links
            // the master flag to the individual days.
            Lunes = false;
            Martes = false;
            Miercoles = false;
            Jueves = false;
            Viernes = false;
            Sabado = false;
            Domingo = false;

            // Each restriction switch pairs by name with a list below, for example RestriccionRuta
            // with Rutas. The class does not keep the switch and the list contents consistent.
            RestriccionRuta = false;
            RestriccionCliente = false;
            RestriccionProducto = false;
            RestriccionEstVen = false;
            IdTipoConteo = 0;
            // TipoConteo starts as an empty TipoConteoInfo while IdTipoConteo is 0. Neither one is
            // filled from the other here.
            TipoConteo = new TipoConteoInfo();
            Prorrogas = new List<ProrrogaValeTipo>();
            Celulas = new List<CelulaValeTipo>();
            Clientes = new List<ClienteValeTipo>();
            EstructurasDeVenta = new List<EstVenValeTipo>();
            Productos = new List<ProductoValeTipo>();
            Rutas = new List<RutaValeTipo>();
        }
        #endregion

        #region Propiedades
        public string Nombre { get; set; }
        public string TipoVigencia { get; set; }
        /// <summary>
        /// ProrrogasPermitidas is a separate count from the Prorrogas list; nothing here checks it
        /// against the list length.
        /// </summary>
        public int ProrrogasPermitidas { get; set; }
        public int DiasVigencia { get; set; }
        public bool RespetarCredito { get; set; }
        public bool RespetarDescuento { get; set; }
        public bool CapturaRuta { get; set; }
        public bool PagosParcial { get; set; }
        /// <summary>
        /// CajasMinimo and CajasMaximo are independent decimals; this class does not compare them.
        /// </summary>
        public decimal CajasMinimo { get; set; }
        public decimal CajasMaximo { get; set; }
        public DateTime FechaInicio { get; set; }
        public DateTime FechaFin { get; set; }
        public DateTime FechaVigencia { get; set; }

        //Por dia
        public bool RestriccionDia { get; set; }
        public bool Lunes { get; set; }
        public bool Martes { get; set; }
        public bool Miercoles { get; set; }
        public bool Jueves { get; set; }
        public bool Viernes { get; set; }
        public bool Sabado { get; set; }
        public bool Domingo { get; set; }

        public bool RestriccionRuta { get; set; }
        public bool RestriccionCliente { get; set; }
        public bool RestriccionProducto { get; set; }
        public bool RestriccionEstVen { get; set; }
        public int IdTipoConteo { get; set; }
        /// <summary>
        /// The internal setter means code outside this assembly can change the object's contents
        /// but cannot replace the instance.
        /// </summary>
        public TipoConteoInfo TipoConteo { get; internal set; }
        public List<ProrrogaValeTipo> Prorrogas { get; set; }
        public List<CelulaValeTipo> Celulas { get; set; }
        public List<ClienteValeTipo> Clientes { get; set; }
        public List<EstVenValeTipo> EstructurasDeVenta { get; set; }
        public List<ProductoValeTipo> Productos { get; set; }
        public List<RutaValeTipo> Rutas { get; set; }
        #endregion Propiedades
    }

    /// <summary>
    /// One extension step for a voucher, with its days, an authorization flag and an Orden number.
    /// The list holding these entries is not sorted by Orden here.
    /// </summary>
    public class ProrrogaValeTipo : TrackableItem
    {
        #region Constructors

        /// <summary>
        /// The empty constructor leaves every member at its type default.
        /// </summary>
        public ProrrogaValeTipo() { }
        #endregion

        #region Propiedades
        public int IdValeProrroga { get; set; }
        public int DiasProrroga { get; set; }
        public bool Autorizacion { get; set; }
        public int Orden { get; set; }
        #endregion Propiedades
    }

    /// <summary>
    /// Cell entry for the Celulas list. Nombre and Codigo start null, unlike the strings of
    /// ValeTipoInfo.
    /// </summary>
    public class CelulaValeTipo : TrackableItem
    {
        #region Constructors

        public CelulaValeTipo() { }
        #endregion

        #region Propiedades
        public int IdCelula { get; set; }
        public string Nombre { get; set; }
        public string Codigo { get; set; }
        #endregion Propiedades
    }

    /// <summary>
    /// Client entry for the Clientes list, with an id plus Nombre and Codigo strings that start
    /// null.
    /// </summary>
    public class ClienteValeTipo : TrackableItem
    {
        #region Constructors

        public ClienteValeTipo() { }
        #endregion

        #region Propiedades
        public int IdCliente { get; set; }
        public string Nombre { get; set; }
        public string Codigo { get; set; }
        #endregion Propiedades
    }

    /// <summary>
    /// Sales-structure entry for EstructurasDeVenta, keyed by IdEstVen, with Nombre and Codigo
    /// starting null.
    /// </summary>
    public class EstVenValeTipo : TrackableItem
    {
        #region Constructors

        public EstVenValeTipo() { }
        #endregion

        #region Propiedades
        public int IdEstVen { get; set; }
        public string Nombre { get; set; }
        public string Codigo { get; set; }
        #endregion Propiedades
    }

    /// <summary>
    /// Product entry for the Productos list, carrying per-product CantMinima and CantMaxima
    /// decimals that start at 0 and are not compared here.
    /// </summary>
    public class ProductoValeTipo : TrackableItem
    {
        #region Constructors

        public ProductoValeTipo() { }
        #endregion

        #region Propiedades
        public int IdProducto { get; set; }
        public string Nombre { get; set; }
        public string Codigo { get; set; }
        public decimal CantMinima { get; set; }
        public decimal CantMaxima { get; set; }
        #endregion Propiedades
    }

    /// <summary>
    /// Route entry for the Rutas list, holding a route id, its code, and a route type with its
    /// description. All the strings start null.
    /// </summary>
    public class RutaValeTipo : TrackableItem
    {
        #region Constructors

        public RutaValeTipo() { }
        #endregion

        #region Propiedades
        public int IdRuta { get; set; }
        public string Codigo { get; set; }
        public string TipoRuta { get; set; }
        public string TipoRutaDesc { get; set; }
        #endregion Propiedades
    }
}

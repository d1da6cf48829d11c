/*
 * Holds a RutasReparto catalog record, with warehouse, vehicle, capacity and account IDs. It also
 * carries a Dotaciones list of DotacionInfo items, each tying an IdArticuloStock to a Cantidad for
 * the route.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Business.RH;
using Miratix.Business.Inventario;
using System.Collections.Generic;
using Miratix.Business.Contabilidad;
using Newtonsoft.Json;

namespace Miratix.Business.Distribucion
{
    [JsonObject(MemberSerialization.OptOut)]
    public class RutasRepartoInfo : CatalogInfo
    {
        /// <summary>
        /// Strings start empty, IdVehiculo and Capacidad start at zero, and Dotaciones starts as an
        /// empty list, so a new route has no null members.
        /// </summary>
        public RutasRepartoInfo()
            : base()
        {
            this.Nombre = String.Empty;
            this.TipoRuta = String.Empty;
            this.IdVehiculo = 0;
            this.Capacidad = decimal.Zero;
            this.Dotaciones = new List<DotacionInfo>();
        }

        public string Nombre { get; set; }
        public int IdEstVen { get; set; }
        public int IdClienteGenerico { get; set; }
        public int IdDispositivoCaptura{ get; set; }
        public int IdAlmacen { get; set; }
        public int IdAlmacenCarga { get; set; }
        public string TipoRuta { get; set; }
        public bool Dotacion { get; set; }
        public int IdVehiculo { get; set; }
        public decimal Capacidad { get; set; }
        public int IdCuenta { get; set; }

        /// <summary>
        /// The internal setter means only code in this assembly can replace the list, while other
        /// code can still add or remove items.
        /// </summary>
        public List<DotacionInfo> Dotaciones { get; internal set; }
    }

    /// <summary>
    /// One provisioned item for a route, tracked through TrackableItem. The constructor sets
    /// Cantidad to zero and creates an empty ArticuloStockInfo, so ArticuloStock is non-null from
    /// the start.
    /// </summary>
    public class DotacionInfo : TrackableItem
    {
        public int IdArticuloStock { get; set; }
        public int IdRutaDotacion { get; set; }
        public decimal Cantidad { get; set; }
        public ArticuloStockInfo ArticuloStock { get; set; }

        public DotacionInfo()
        {
            this.Cantidad = Decimal.Zero;
            this.ArticuloStock = new ArticuloStockInfo();
        }
    }
}

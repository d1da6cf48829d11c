/*
 * Plain data shapes for the CategoriasPresupuestales catalog, with no behaviour beyond constructor
 * defaults. The Info class is the catalog record, with a Nombre, an account id and lists of linked
 * Articulo and Servicio entries. The Item classes are list rows, and one of them adds four amounts
 * plus per-article and per-service rows. CategoriaPresupuestalSave carries one category together
 * with Articulo and Servicio arrays and their separate ArticulosEliminados and ServiciosEliminados
 * arrays.
 */
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.Compras {
    /// <summary>
    /// With OptOut, Json.NET serializes every public member not marked as ignored, so the public
    /// fields Articulos and Servicios are written along with the properties.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class CategoriasPresupuestalesInfo : CatalogInfo {
        /// <summary>
        /// These defaults keep Nombre, Articulos and Servicios non-null on a new instance, so
        /// callers can add to the lists without a null check.
        /// </summary>
        public CategoriasPresupuestalesInfo() {
            this.Nombre = string.Empty;
            this.Articulos = new List<Articulo>();
            this.Servicios = new List<Servicio>();
        }

        public string Nombre { get; set; }
        public int IdCuenta { get; set; }
        public List<Articulo> Articulos;
        public List<Servicio> Servicios;
    }

    public class CategoriasPresupuestalesItem : ICatalogItem {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }

    public class PresupuestoCategoriaPresupuestalItem : CategoriasPresupuestalesItem {
        public decimal MontoPresupuesto { get; set; }
        public decimal MontoUtilizado { get; set; }
        public decimal MontoApartado { get; set; }
        public decimal MontoDisponible { get; set; }
        /// <summary>
        /// Unlike the Info class, these two fields have no initializer and stay null until
        /// assigned. Their element types are the plural Articulos and Servicios row classes below,
        /// not Articulo and Servicio.
        /// </summary>
        public List<Articulos> Articulos;
        public List<Servicios> Servicios;
    }
    /// <summary>
    /// A per-article row of the four amounts, keyed by IdPresupuestoCatDet and IdArticulo;
    /// Servicios below has the same amounts keyed by IdServicio.
    /// </summary>
    public class Articulos {
        public int IdPresupuestoCatDet { get; set; }
        public decimal MontoPresupuesto { get; set; }
        public decimal MontoUtilizado { get; set; }
        public decimal MontoApartado { get; set; }
        public decimal MontoDisponible { get; set; }
        public string Articulo { get; set; }
        public int IdArticulo { get; set; }
    }
    public class Servicios {
        public int IdPresupuestoCatDet { get; set; }
        public decimal MontoPresupuesto { get; set; }
        public decimal MontoUtilizado { get; set; }
        public decimal MontoApartado { get; set; }
        public decimal MontoDisponible { get; set; }
        public int IdServicio { get; set; }
        public string Servicio { get; set; }
    }
    public class CategoriaPresupuestalSave {
        public CategoriasPresupuestalesInfo CategoriaPresupuestal { get; set; }
        public Articulo[] Articulos { get; set; }
        public Articulo[] ArticulosEliminados { get; set; }
        public Servicio[] Servicios { get; set; }
        public Servicio[] ServiciosEliminados { get; set; }
    }

    public class Articulo : TrackableItem {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
        public bool Selected { get; set; }
    }
    public class Servicio : TrackableItem {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        /// <summary>
        /// UltimoCosto is an int, while every amount in the row classes above is decimal.
        /// </summary>
        public int UltimoCosto { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
        public bool Selected { get; set; }
    }
}

/*
 * Holds one business unit's catalog fields as a plain settable record for ICatalogItem, with no
 * behavior of its own.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    public class UnidadNegocioItem : ICatalogItem
    {
        /// <summary>
        /// Leaves strings null, integers zero and flags false until callers assign them.
        /// </summary>
        public UnidadNegocioItem() { }

        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Region { get; set; }
        public string ZonaVenta { get; set; }
        public string TipoPrecio { get; set; }
        public string PoliticaDescuento { get; set; }
        public bool AfectarInventario { get; set; }
        public int IdAlmacen { get; set; }
        public bool EditarAlmacen { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }
}

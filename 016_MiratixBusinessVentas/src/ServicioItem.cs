/*
 * Display row for the service catalog, carrying flow and commercial structure as names rather than
 * ids, plus status flags and a selection marker.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    public class ServicioItem:ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Flujo { get; set; }
        public string EstructuraComercial { get; set; }
        public bool Libre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
        public bool Selected { get; set; }
        
    }
}

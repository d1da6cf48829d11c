/*
 * Flat stock article list row; the unit of measure is text, not an id, and the empty constructor
 * leaves every string null.
 */
namespace Miratix.Business.Inventario
{
    public class ArticuloStockItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string UnidadMedida { get; set; }
        public string GTIN { get; set; }
        public string Estatus { get; set; }
        public bool Activo { get; set; }

        public ArticuloStockItem()
        {
        }
    }
}

using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Partida de artículo de una lista de precios (Sales.ListasPreciosArticulosINS): el ID es el artículo
    /// </summary>
    public class ArticuloListaPrecios : TrackableItem
    {
        public decimal Precio { get; set; }
        public int IdDivisa { get; set; }
    }
}

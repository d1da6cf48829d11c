using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Partida de servicio de una lista de precios (Sales.ListasPreciosServiciosINS): el ID es el servicio
    /// </summary>
    public class ServicioListaPrecios : TrackableItem
    {
        public decimal Precio { get; set; }
        public int IdDivisa { get; set; }
    }
}

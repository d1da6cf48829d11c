using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    /// <summary>
    /// Partida de artículo de un grupo de descuentos, con los cinco porcentajes en orden
    /// (Sales.GruposDescuentosArticulosINS): el ID es el artículo
    /// </summary>
    public class ArticuloGrupoDescuentos : TrackableItem
    {
        public decimal PorcentajeDescuento1 { get; set; }
        public decimal PorcentajeDescuento2 { get; set; }
        public decimal PorcentajeDescuento3 { get; set; }
        public decimal PorcentajeDescuento4 { get; set; }
        public decimal PorcentajeDescuento5 { get; set; }
    }
}

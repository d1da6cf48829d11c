/*
 * Trackable row pairing a discount group's code, name and status with the five discount
 * percentages a service gets under it, the same five values UpdateServicioGrupoDescuento takes.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Ventas
{
    public class ServicioGrupoDescuentos : TrackableItem
    {
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
        public decimal PorcentajeDescuento1 { get; set; }
        public decimal PorcentajeDescuento2 { get; set; }
        public decimal PorcentajeDescuento3 { get; set; }
        public decimal PorcentajeDescuento4 { get; set; }
        public decimal PorcentajeDescuento5 { get; set; }
    }
}

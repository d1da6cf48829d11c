/*
 * Tracks one budget line of a category, with its budgeted, reserved and used amounts;
 * MontoDisponible is computed on each read and never stored.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Compras
{
    public class CategoriaDetail : TrackableItem
    {
        public int IdPresupuestoDet { get; set; }
        public string Descripcion { set; get; }
        public int IdArticulo { set; get; }
        public int IdServicio { get; set; }
        public decimal MontoPresupuesto { set; get; }
        public decimal MontoUtilizado { set; get; }
        public decimal MontoApartado { set; get; }
        public decimal MontoDisponible
        {
            // For example, 1000 budgeted, 200 reserved and 300 used gives 500; nothing clamps the
            // result, so it can go negative.
            get { return MontoPresupuesto - MontoApartado - MontoUtilizado; }
        }
    }
}

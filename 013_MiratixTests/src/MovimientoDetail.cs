/*
 * Extends the shared document detail with an article, a unit and a quantity.
 */
using Miratix.Kernel.Business;

namespace Miratix.Tests
{
    public class MovimientoDetail : DocumentDetail
    {
        public string Articulo { get; set; }

        public string Unidad { get; set; }

        public decimal Cantidad { get; set; }
    }
}

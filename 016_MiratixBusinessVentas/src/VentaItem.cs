/*
 * Pairs a string Id with a string Nombre; holds no logic.
 */
using Miratix.Ventas.Schema.Registro;

namespace Miratix.Business.Ventas
{
    public class VentaItem
    {
        public string Id { get; set; }
        public string Nombre { get; set; }
    }
}

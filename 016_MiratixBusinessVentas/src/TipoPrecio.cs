/*
 * Codes for pricing by price list or by sales zone.
 */
namespace Miratix.Business.Ventas
{
    public class TipoPrecio
    {
        public const string LISTA_PRECIOS = "L";
        public const string ZONA_VENTA = "Z";
    }
}

/*
 * Codes telling whether discounts apply before or after taxes.
 */
namespace Miratix.Business.Ventas
{
    public class PoliticaDescuentos
    {
        public const string ANTES_IMPUESTOS = "A";
        public const string DESPUES_IMPUESTOS = "D";
    }
}

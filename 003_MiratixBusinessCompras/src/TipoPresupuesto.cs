/*
 * Holds one-letter string codes as compile-time constants, each naming a kind of budget control.
 */
namespace Miratix.Business.Compras
{
    public static class TipoPresupuesto
    {
        public const string NO_CONTROLADO = "N";
        public const string DEPARTAMENTO = "D";
        public const string CATEGORIA_PRESUPUESTAL = "C";
        public const string DETALLADO = "D";
    }
}

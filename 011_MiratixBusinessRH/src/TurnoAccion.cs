/*
 * Shift action codes as one-letter strings, each matching its constant name's initial.
 */
namespace Miratix.Business.RH
{
    public static class TurnoAccion
    {
        public const string FALTA = "F";

        public const string RESTRICCION_DIA_POSTERIOR = "R";

        public const string PERSONALIZADA = "P";

        public const string NO_REALIZAR_ACCION = "N";
    }
}

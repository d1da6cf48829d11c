/*
 * Shift type codes stored as initials: S, M and P.
 */
namespace Miratix.Business.RH
{
    public static class TurnoTipo
    {
        public const string Semanal = "S";

        public const string Mensual = "M";

        public const string Personalizado = "P";
    }
}

/*
 * Holds one-letter status codes as strings; each value is its constant name's first letter.
 */
namespace Miratix.Business.RH
{
    public static class KardexEstatus
    {
        public const string Asistencia = "A";

        public const string Falta = "F";

        public const string Descanso = "D";

        public const string Retardo = "R";

        public const string Suspensin = "S";
    }
}

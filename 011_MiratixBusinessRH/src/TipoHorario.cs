namespace Miratix.Business.RH
{
    /// <summary>
    /// Agrupa los valores absolutos de tipo de horario
    /// </summary>
    public static class TipoHorario
    {
        /// <summary>
        /// Stored schedule type code; only these two letters are defined.
        /// </summary>
        public const string Normal = "N";

        public const string LibreOAbierto = "L";
    }
}

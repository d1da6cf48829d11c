namespace Miratix.Business.RH
{
    /// <summary>
    /// Agrupa los valores absolutos de tipo per/ded
    /// </summary>
    public static class TipoPerDed
    {
        /// <summary>
        /// Numeric pay-item kinds, stored as integers; existing values must not be renumbered.
        /// </summary>
        public const int PERCEPCION = 1;

        public const int DEDUCCION = 2;

        public const int OTRO_PAGO = 3;

        public const int INCAPACIDAD = 4;
    }
}

namespace Miratix.Business.RH
{
    /// <summary>
    /// Tipo de calendario
    /// </summary>
    public enum TipoCalendario
    {
        /// <summary>
        /// Semanal
        /// </summary>
        Semanal = 1,
        /// <summary>
        /// Mensual
        /// </summary>
        Mensual,
        /// <summary>
        /// Personalizado
        /// </summary>
        Personalizado
    }
}

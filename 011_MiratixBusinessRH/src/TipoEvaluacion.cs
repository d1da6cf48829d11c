namespace Miratix.Business.RH
{
    /// <summary>
    /// Agrupa los valores absolutos de tipo de evaluacion
    /// </summary>
    public static class TipoEvaluacion
    {
        /// <summary>
        /// Text keys persisted as stored values; renaming them breaks matching against existing
        /// data.
        /// </summary>
        public const string NoEvaluarSalida = "NO_EVALUAR_SALIDA";

        public const string EvaluarConEntrada = "EVALUAR_CON_ENTRADA";

        public const string SalidaFija = "SALIDA_FIJA";
    }
}

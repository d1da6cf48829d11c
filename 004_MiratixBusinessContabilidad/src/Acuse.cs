namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Constantes utilizadas en el comnejo de Acuses
    /// </summary>
    public class Acuse
    {
        /// <summary>
        /// Nombre del tipo de acuse de cancelacion
        /// </summary>
        public const string CANCELACION = "CANCELACION";
        /// <summary>
        /// Nombre del tipo de acuse de consulta de cancelacion
        /// </summary>
        public const string CONSULTA_SAT = "CONSULTA_SAT";
        /// <summary>
        /// Nombre del tipo de acuse de aceptacion de solicitud de cancelacion
        /// </summary>
        public const string ACEPTACION_RECHAZO = "ACEPTACION_RECHAZO_SOLICITUD";
    }
}

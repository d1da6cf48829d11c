namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Tipos de acuses que pueden existen
    /// 1. Cancelacion
    /// 2. Consulta de cancelacion
    /// </summary>
    public class AcuseTipoInfo
    {
        /// <summary>
        /// IdAcuseTipo 1 is cancellation and 2 is cancellation status query, per the summary above.
        /// </summary>
        public int IdAcuseTipo { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string NodePath { get; set; }

        public AcuseTipoInfo()
        {
            this.Codigo = string.Empty;
            this.Nombre = string.Empty;
            this.NodePath = string.Empty;
        }
    }
}

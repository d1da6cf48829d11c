using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Encapsula las propiedades básicas de SegmentoNegocio
    /// </summary>
    public class SegmentoNegocioInfo : CatalogInfo
    {
        public SegmentoNegocioInfo()
        {
            // Nombre starts empty, so Update never sends null for a new segment.
            this.Nombre = string.Empty;
        }

        public string Nombre { get; set; }
    }
}

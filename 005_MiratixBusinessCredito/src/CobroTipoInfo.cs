/*
 * Holds one collection type's data on top of the common catalog fields: a name, a linked concept
 * id and three flags. The name starts empty rather than null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Descripción breve de CobroTipoInfo
    /// </summary>
    public class CobroTipoInfo : CatalogInfo
    {
        public CobroTipoInfo()
        {
            this.Nombre = string.Empty;
        }

        public string Nombre { get; set; }

        public int IdConcepto { get; set; }

        public bool Interno { get; set; }

        public bool ComprobantePago { get; set; }

        public bool AfectaAdeudo { get; set; }
    }
}

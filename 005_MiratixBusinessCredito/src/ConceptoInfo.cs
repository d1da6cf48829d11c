/*
 * Carries one concept's catalog data plus a name, an affector text, a breakdown flag and an
 * IdRacTit value. Both strings start empty rather than null.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Credito
{
    /// <summary>
    /// Información de los Conceptos
    /// </summary>
    public class ConceptoInfo : CatalogInfo
    {
        public ConceptoInfo()
        {
            this.Nombre = string.Empty;
            this.Afectador = string.Empty;
        }

        public string Nombre { get; set; }

        public string Afectador { get; set; }

        public bool Desglozado { get; set; }

        public int IdRacTit { get; set; }
    }
}

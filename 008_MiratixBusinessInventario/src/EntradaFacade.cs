/*
 * Exposes transfer-between-warehouse documents through the generic document facade, built on a new
 * EntradaService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    public class EntradaFacade : DocumentFacade<EntradaInfo, EntradaDetail, EntradaService>
    {
        public EntradaFacade() : base(new EntradaService())
        {
        }
    }
}

/*
 * Exposes exit documents through the generic document facade, built on a new SalidaService.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.Inventario
{
    public class SalidaFacade : DocumentFacade<SalidaInfo, SalidaDetail, SalidaService>
    {
        public SalidaFacade() : base(new SalidaService())
        {
        }
    }
}

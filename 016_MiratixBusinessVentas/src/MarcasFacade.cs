/*
 * Wires MarcasInfo catalog operations to MarcasService; all behavior comes from the inherited
 * CatalogFacade.
 */
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    public class MarcasFacade : Miratix.Kernel.Business.CatalogFacade<MarcasInfo, MarcasService>
    {
        public MarcasFacade()
            : base(new MarcasService())
        {

        }
    }
}

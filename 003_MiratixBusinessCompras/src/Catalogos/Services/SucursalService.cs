/*
 * An empty service class: its parameterless constructor does nothing, and the class keeps no
 * state.
 */
namespace Miratix.Business.Compras.Catalogos.Services
{
    public class SucursalService
    {
        public SucursalService()
        {

        }
    }
}

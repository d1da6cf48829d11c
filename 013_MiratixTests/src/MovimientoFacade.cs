/*
 * Ties the generic document facade to Movimiento types through a MovimientoService with an empty
 * session and no connection.
 */
namespace Miratix.Tests
{
    public class MovimientoFacade : 
        Kernel.Business.DocumentFacade<MovimientoInfo, MovimientoDetail, MovimientoService>
    {
        public MovimientoFacade() :
            base(new MovimientoService())
        {
        }
    }
}

/*
 * Declares an empty internal class with only a parameterless constructor.
 */
namespace Miratix.Business.Mantenimiento.Catalogos
{
    class GrupoEquipos
    {
        public GrupoEquipos()
        {
        }
    }
}

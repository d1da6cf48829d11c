/*
 * Contract that maps an entity id to its account id, returning it as an int.
 */
namespace Miratix.Business.Contabilidad
{
    public interface IEntidadContableService
    {
        int GetIdCuenta(int id);
    }
}

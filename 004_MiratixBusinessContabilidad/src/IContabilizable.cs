/*
 * Contract for objects that expose an account id, IdCuenta, which callers can read and replace.
 */
namespace Miratix.Business.Contabilidad
{
    public interface IContabilizable
    {
        int IdCuenta
        {
            get;
            set;
        }
    }
}

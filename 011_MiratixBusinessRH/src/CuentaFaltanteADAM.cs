
/*
 * ADAMService.CuentasFaltantes fills this per row with an account and a worker.
 */
namespace Miratix.Business.RH
{
    public class CuentaFaltanteADAM
    {
        public string Cuenta { get; set; }

        public string Trabajador { get; set; }
    }
}

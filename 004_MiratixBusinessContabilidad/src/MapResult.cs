/*
 * One mapped posting line: an account id paired with an amount, which MapDetail in
 * ContabilizacionService groups by IdCuenta while summing Importe.
 */
namespace Miratix.Business.Contabilidad
{
    public class MapResult
    {
        public int IdCuenta { get; set; }

        public decimal Importe { get; set; }

        public MapResult()
        {

        }

        public MapResult(int idCuenta, decimal importe)
        {
            this.IdCuenta = idCuenta;
            this.Importe = importe;
        }
    }
}

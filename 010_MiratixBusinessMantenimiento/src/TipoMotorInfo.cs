/*
 * Catalog record for TipoMotorService: Nombre (empty by default), IdTipoCombustible, Cilindraje,
 * CentimetrosCubicos as a decimal, Potencia and IdCuenta.
 */
using Miratix.Kernel.Business;


namespace Miratix.Business.Mantenimiento
{
    public class TipoMotorInfo : CatalogInfo
    {
        public TipoMotorInfo()
        {
            this.Nombre = string.Empty;
        }

        #region "Propiedades de Informacion"

        public string Nombre { get; set; }
        public int IdTipoCombustible { get; set; }
        public int Cilindraje { get; set; }
        public decimal CentimetrosCubicos { get; set; }
        public int Potencia { get; set; }
        public int IdCuenta { get; set; }
        #endregion
    }
}

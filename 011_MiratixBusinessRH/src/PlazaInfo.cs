/*
 * Catalog record with a name, a puesto id and an account id, filled and saved by PlazaService.
 */
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.RH
{
    public class PlazaInfo : CatalogInfo
    {
        public string Nombre { get; set; }

        public int IdPuesto { get; set; }

        public int IdCuenta { get; set; }

        public PlazaInfo()
        {
            Nombre = string.Empty;
        }
    }
}

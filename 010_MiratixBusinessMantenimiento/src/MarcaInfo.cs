/*
 * Catalog entry for a brand with a name, a service type, an account and its SubMarca list. The
 * constructor creates that list empty, and MarcaService.Update walks it by State.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Mantenimiento
{
    public class MarcaInfo : CatalogInfo
    {
        #region Propiedades
        public string Nombre { get; set; }
        public int IdServicioTipo { get; set; }
        public int IdCuenta { get; set; }
        public List<SubMarca> SubMarcas { get; set; }
        #endregion

        #region Constructores
        public MarcaInfo()
        {
            Nombre = string.Empty;
            SubMarcas = new List<SubMarca>();
        }
        #endregion
    }
}

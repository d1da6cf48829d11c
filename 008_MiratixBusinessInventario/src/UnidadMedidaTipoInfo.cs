/*
 * Unit-of-measure type record with only a name, which the constructor sets to an empty string
 * instead of null.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Inventario
{
    public class UnidadMedidaTipoInfo : CatalogInfo
    {
        #region Constructors

        public UnidadMedidaTipoInfo()
        {
            this.Nombre = String.Empty;
        }

        #endregion

        #region Properties
        public String Nombre { get; set; }

        #endregion
    }
}

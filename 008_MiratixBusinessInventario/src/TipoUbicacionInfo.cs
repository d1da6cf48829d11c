/*
 * Location-type record with a name and an account id; Nombre starts as an empty string and
 * IdCuenta as zero.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Inventario
{
    public class TipoUbicacionInfo : CatalogInfo
    {
        #region Constructors

        public TipoUbicacionInfo()
        {
            Nombre = String.Empty;
        }

        #endregion

        #region Properties
        public String Nombre { get; set; }

        public Int32 IdCuenta { get; set; }

        #endregion
    }
}

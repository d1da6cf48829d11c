/*
 * Inventory-type record holding a name and an Id; the constructor starts Nombre as an empty string
 * rather than null.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Inventario
{
    public class TipoInventarioInfo : CatalogInfo
    {
        #region Constructors

        public TipoInventarioInfo()
        {
            Nombre = String.Empty;
        }

        #endregion

        #region Properties
        public String Nombre { get; set; }

        public Int32 Id { get; set; }

        #endregion
    }
}

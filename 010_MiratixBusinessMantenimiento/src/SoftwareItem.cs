using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Renglón ligero de software, usado en las listas por sucursal.
    /// </summary>
    public class SoftwareItem : ICatalogItem
    {
        #region Propiedades
        public Int32 ID { get; set; }
        public String Codigo { get; set; }
        public String Nombre { get; set; }
        public Boolean Activo { get; set; }
        public String Estatus { get; set; }
        #endregion
    }
}

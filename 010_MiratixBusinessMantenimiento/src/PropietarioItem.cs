using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    /// <summary>
    /// Renglón ligero de propietarios, usado en las listas por sucursal.
    /// </summary>
    public class PropietarioItem : ICatalogItem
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

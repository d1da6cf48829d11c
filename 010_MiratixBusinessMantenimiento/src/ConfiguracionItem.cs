/*
 * Flat list row for a configuration that carries the ICatalogItem members. Its strings start null
 * because there is no constructor.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class ConfiguracionItem : ICatalogItem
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

/*
 * List row for a tire that implements ICatalogItem and adds idVehiculo. It has no constructor, so
 * its strings start null and its numbers start at 0.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class LlantaItem : ICatalogItem
    {
        #region Propiedades
        public Int32 ID { get; set; }
        public String Codigo { get; set; }
        public String Nombre { get; set; }
        public Int32 idVehiculo { get; set; }
        public Boolean Activo { get; set; }
        public String Estatus { get; set; }
        #endregion
    }
}

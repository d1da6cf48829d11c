/*
 * Flat warehouse row with id, code, name, status text and active flag, tracked through
 * TrackableItem; it sets no defaults, so its strings start as null.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Search;
using System.Data.SqlClient;

namespace Miratix.Business.Inventario
{
    public class AlmacenProvisionItem : TrackableItem
    {
        #region Properties
        public bool Activo { get; set; }
        public string Codigo { get; set; }
        public string Estatus { get; set; }
        public int ID { get; set; }
        public string Nombre { get; set; }
        #endregion
    }
}

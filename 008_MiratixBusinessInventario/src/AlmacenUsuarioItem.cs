/*
 * Warehouse row that adds a person's name and two flags, Entrada and Salida, to the id, code,
 * name, status text and active flag; it inherits TrackableItem and leaves strings null until set.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Miratix.Kernel.Search;
using System.Data.SqlClient;

namespace Miratix.Business.Inventario
{
    public class AlmacenUsuarioItem : TrackableItem
    {
        #region Properties
        public bool Activo { get; set; }
        public string Codigo { get; set; }
        public string Estatus { get; set; }
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string NombrePersona { get; set; }
        public bool Entrada { get; set; }
        public bool Salida { get; set; }
        #endregion
    }
}

/*
 * Holds one checador user with its code, name, password, type and flags, tied by IdEmpleado to an
 * employee that is also carried as an EmpleadoItem.
 */
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class ChecadorUsuarioItem: TrackableItem
    {
        public int ID { get; set; }
        public int IdChecador { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public string Passwd { get; set; }
        public int Tipo { get; set; }
        public bool AfectaIncidencia { get; set; }
        public int IdEmpleado { get; set; }
        public bool Activo { get; set; }
        public bool Nuevo { get; set; }

        public EmpleadoItem Empleado { get; set; }

        /// <summary>
        /// Strings start empty and Empleado starts as a new EmpleadoItem, so a newly built item has
        /// no null strings or Empleado.
        /// </summary>
        public ChecadorUsuarioItem()
        {
            Codigo = string.Empty;
            Nombre = string.Empty;
            Passwd = string.Empty;
            Empleado = new EmpleadoItem();
        }
    }
}

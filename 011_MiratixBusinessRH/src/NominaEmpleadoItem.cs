/*
 * Trackable per-employee entry of a payroll: Dias, the linked payroll receipt's id and date, and
 * the employee, with IdEmpleado tied to EmpleadoService by EntityAttribute.
 */
using System;
using Miratix.Kernel.Business;
using Newtonsoft.Json;

namespace Miratix.Business.RH
{
    public class NominaEmpleadoItem : TrackableItem
    {
        public int ID { get; set; }
        [EntityAttribute("Empleado", typeof(EmpleadoService), typeof(EmpleadoInfo))]
        public int IdEmpleado { get; set; }
        public int Dias { get; set; }
        public string IdReciboNomina { get; set; }
        public DateTime FechaReciboNomina { get; set; }
        public EmpleadoInfo Empleado { get; set; }

        public NominaEmpleadoItem() 
        {
            // Defaults to empty rather than null, so readers get an empty string when no receipt
            // id is set.
            IdReciboNomina = string.Empty;
        }
    }
}

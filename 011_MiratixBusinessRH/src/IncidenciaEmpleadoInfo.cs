/*
 * Holds one incident entry with its date, type, folio and note, plus the list of employees it
 * applies to.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;

namespace Miratix.Business.RH
{
    public class IncidenciaEmpleadoInfo
    {
        public Int32 ID { get; set; }
        public DateTime Fecha { get; set; }
        public Int32 IdIncidencia { get; set; }
        public String Folio { get; set; }
        public String Observacion { get; set; }

        public List<EmpleadoItem> Empleados { get; set; }

        /// <summary>
        /// Strings start empty and the list starts non-null, so callers need no null checks.
        /// </summary>
        public IncidenciaEmpleadoInfo()
        {
            Folio = String.Empty;
            Observacion = String.Empty;
            Empleados = new List<EmpleadoItem>();
        }       
    }
}

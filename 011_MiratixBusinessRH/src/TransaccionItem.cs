/*
 * Holds one checador transaction, with the employee, the checador and its time in Fecha, plus
 * flags for processed and manual entries, a verification mode, reason IDs and the creating user.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.RH
{
    public class TransaccionItem: TrackableItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public int IdEmpleado { get; set; }
        public DateTime Fecha { get; set; }
        public int IdChecador { get; set; }
        public bool Procesada { get; set; }
        public int ModoVerificacion { get; set; }
        public bool Manual { get; set; }
        public int inOutMotivo { get; set; }
        public int IdMotivo { get; set; }
        public int UserCreate { get; set; }
        public string Usuario { get; set; }

        /// <summary>
        /// Only Codigo defaults to empty, so Usuario stays null and Fecha stays DateTime.MinValue.
        /// </summary>
        public TransaccionItem () {
            Codigo = string.Empty;
        }
    }
}

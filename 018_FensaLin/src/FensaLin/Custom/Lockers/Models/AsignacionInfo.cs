/*
 * Mutable data holder with text, integer and date fields. Its constructor gives every property a
 * non-null starting value.
 */
using Miratix.Kernel;
using Miratix.Kernel.Search;
using Miratix.Kernel.Security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace FensaLin.Custom.Lockers.Models
{
    public class AsignacionInfo
    {
        public string Codigo { get; set; }
        public int CantLlaves { get; set; }
        public int IdLocker { get; set; }
        public int IdLlave { get; set; }
        public DateTime FechaAsignacion { get; set; }
        public string HoraAsignacion { get; set; }

        /// <summary>
        /// Strings start empty and numbers start at zero. FechaAsignacion is stamped with the
        /// current UTC time, not local time.
        /// </summary>
        public AsignacionInfo()
        {
            this.Codigo = "";
            this.CantLlaves = 0;
            this.IdLocker = 0;
            this.IdLlave = 0;
            this.FechaAsignacion = DateTime.UtcNow;
            this.HoraAsignacion = "";
        }
    }
}

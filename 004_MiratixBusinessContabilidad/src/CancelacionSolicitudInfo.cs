using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// CreateDate is left at its default value unless it is set.
    /// </summary>
    public class CancelacionSolicitudInfo
    {
        public int IdCancelacionSolicitud { get; set; }
        public DateTime Fecha { get; set; }
        public string UUID { get; set; }
        public bool Rechazada { get; set; }
        public string IdComprobante { get; set; }
        public DateTime FechaComprobante { get; set; }
        public bool Notificado { get; set; }
        public DateTimeOffset CreateDate { get; set; }

        public CancelacionSolicitudInfo()
        {
            this.UUID = string.Empty;
            this.IdComprobante = string.Empty;
        }        
    }
}

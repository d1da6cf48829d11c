/*
 * Holds the outcome of accepting or rejecting one cancellation request. It links the request
 * (IdCancelacionSolicitud), the acuse produced (IdAcuse) and an error flag with its text.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Contabilidad
{
    public class AceptacionRechazoAcuseInfo
    {
        public int IdAceptacionCancelacionAcuse { get; set; }
        public int IdCancelacionSolicitud { get; set; }
        public int IdAcuse { get; set; }
        public bool Error { get; set; }
        public string ErrorText { get; set; }
        public DateTimeOffset CreateDate { get; set; }

        public AceptacionRechazoAcuseInfo()
        {
            this.ErrorText = string.Empty;
            // Stamped with local time and offset when the object is built, so a new record already
            // carries its creation moment. ErrorText starts empty, not null.
            CreateDate = System.DateTimeOffset.Now;
        }        
    }
}

/*
 * Holds data for one equipment photo: a file Guid, a date, a description, a Uri and a FileInfo.
 * The constructor stamps Fecha with the local DateTime.Now at the moment the object is created.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class FotografiaEquipo
    {
        #region Propiedades
        public Guid IdArchivo { get; set; }
        public DateTime Fecha { get; set; }
        public String Descripcion { get; set; }
        public String Uri { get; set; }
        public FileInfo Archivo { get; set; }
        #endregion

        #region Constructor
        public FotografiaEquipo()
        {
            Fecha = DateTime.Now;
            Descripcion = String.Empty;
            // Archivo is built from the two literal strings shown, so every new photo starts with
            // the same FileInfo settings.
            Archivo = new FileInfo("images", "Maintenance-Equipos");
        }
        #endregion
    }
}

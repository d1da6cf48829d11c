/*
 * Tracked release of an application with its own ID, version text, file, release time and an
 * Opcional flag. The constructor stamps Lanzamiento with DateTimeOffset.Now and creates an empty
 * FileInfo.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class VersionItem : TrackableItem
    {
        #region Propiedades
        public int ID { get; set; }
        public string VersionAplicacion { get; set; }
        public FileInfo Aplicacion { get; set; }
        public DateTimeOffset Lanzamiento { get; set; }
        public bool Opcional { get; set; }
        #endregion

        #region Constructores
        public VersionItem()
        {
            VersionAplicacion = string.Empty;
            Aplicacion = new FileInfo();
            Lanzamiento = DateTimeOffset.Now;
        }
        #endregion
    }
}

/*
 * Pairs a device with an application by their two ids, together with the name, package, version, a
 * visibility flag, FirebaseToken and an active flag. New instances start visible and active, with
 * empty strings, IdAplicacion set to 0 and an empty AplicacionInfo, so Aplicacion is not null
 * unless code in this assembly replaces it.
 */
using Miratix.Kernel.Business;
using System;

namespace Miratix.Business.Mantenimiento
{
    public class DispositivoAplicacionItem : TrackableItem
    {
        #region Propiedades
        public int IdDispositivo { get; set; }
        public int IdAplicacion { get; set; }
        public string Nombre { get; set; }
        public string Package { get; set; }
        public string Version { get; set; }
        public bool Visible { get; set; }
        public string FirebaseToken { get; set; }
        public bool Activo { get; set; }
        public AplicacionInfo Aplicacion { get; internal set; }
        #endregion

        #region Constructor
        public DispositivoAplicacionItem()
        {
            Version = string.Empty;
            IdAplicacion = 0;
            Nombre = string.Empty;
            Package = string.Empty;
            Version = string.Empty;
            Visible = true;
            FirebaseToken = string.Empty;
            Activo = true;
            Aplicacion = new AplicacionInfo();
        }
        #endregion
    }
}

/*
 * Holds the data shapes for the Checador catalog. ChecadorItem is the light list entry with ID,
 * code, name, active flag and status. ChecadorInfo extends the catalog base with connection
 * settings, remote-link settings, firmware data and the list of the device's users.
 */
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System.Collections.Generic;

namespace Miratix.Business.RH
{
    public class ChecadorItem : ICatalogItem
    {
        public int ID { get; set; }
        public string Codigo { get; set; }
        public string Nombre { get; set; }
        public bool Activo { get; set; }
        public string Estatus { get; set; }
    }

    public class ChecadorInfo : CatalogInfo
    {
        /// <summary>
        /// Strings start empty and Usuarios starts as an empty list, so callers can read or add to
        /// them without null checks. TipoConexion and Firmware are left null.
        /// </summary>
        public ChecadorInfo()
        {
            this.Nombre = string.Empty;
            this.DireccionIp = string.Empty;
            this.Password = string.Empty;
            this.Licencia = string.Empty;
            this.DireccionEnlace = string.Empty;
            this.Usuarios = new List<ChecadorUsuarioItem>();
        }

        public string Nombre { get; set; }
        public string TipoConexion { get; set; }
        public string DireccionIp { get; set; }
        public int Puerto { get; set; }
        public int ComPort { get; set; }
        public int BaudRate { get; set; }
        public string Password { get; set; }
        public int OrdenDescarga { get; set; }
        public bool SincronizarReloj { get; set; }
        public string Licencia { get; set; }
        public int IdFirmware { get; set; }
        public bool EnlaceRemoto { get; set; }
        public string DireccionEnlace { get; set; }
        public int PuertoEnlace { get; set; }
        public List<ChecadorUsuarioItem> Usuarios { get; set; }
        public FirmwareInfo Firmware { get; set; }
    }
}

/*
 * Plain data holders with no behavior: a Checador user record linked to an employee through
 * IdEmpleado, a Huella record keyed by code and identifier with a version number, and a user event
 * tied to a Checador with its applied flag and time.
 */
using Miratix.Biometric;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using System;

namespace Miratix.Business.RH
{
    public class ChecadorUsuarioCel
    {
        public int Identity { get; set; }
        public string Code { get; set; }
        public string NombreCorto { get; set; }
        public bool AfectaIncidencia { get; set; }
        public int Tipo { get; set; }
        public bool Activo { get; set; }
        public int IdEmpleado { get; set; }
    }

    public class HuellaUsuarioCel
    {
        public int Identity { get; set; }
        public string Code { get; set; }
        public int Identificador { get; set; }
        public string Huella { get; set; }
        public int Version { get; set; }
    }

    public class EventosUsuarioInfo
    {
        public int IdEventoUsuario { get; set; }
        public DateTime Fecha { get; set; }
        public int IdEmpleado { get; set; }
        public string Codigo { get; set; }
        public int IdChecador { get; set; }
        public int IdEventoTipo { get; set; }
        public bool Restringir { get; set; }
        public string Mensaje { get; set; }
        public bool Aplicado { get; set; }
        /// <summary>
        /// A non-nullable DateTime, so if it is never assigned it reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime HoraAplicado { get; set; }
        public bool Activo { get; set; }
        public int IdUser { get; set; }
    }
}

using Miratix.Kernel.Business;
using Miratix.Kernel.General;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Miratix.Kernel.Security
{
    /// <summary>
    /// Opt-out serialization: every public member is written to JSON unless it is marked to be
    /// ignored.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class UsuarioInfo : CatalogInfo
    {
        /// <summary>
        /// Set only inside this assembly; callers read it through IdPersona.
        /// </summary>
        internal int _IdPersona;
        internal bool _IsAdministrator = false;
        /// <summary>
        /// Constructor
        /// </summary>
        public UsuarioInfo()
        {
            // Every collection and string starts non-null, so callers can iterate or compare
            // without null checks.
            Persona = new PersonaInfo();
            Grupos = new List<GrupoItem>();
            Password = string.Empty;
            DomainUser = string.Empty;
            Correo = string.Empty;
            // The photo starts bound to the "images" folder and the "dbo-Usuarios" owner before
            // any file is attached.
            Foto = new FileInfo("images", "dbo-Usuarios");
            Empresas = new List<EmpresaItem>();
            Sucursales = new List<SucursalItem>();
        }
        /// <summary>
        /// Password del usuario, de uso interno
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Alias of the base Code, so UserName and Code always hold the same value.
        /// </summary>
        public string UserName
        {
            get { return base.Code; }
            set
            {
                base.Code = value;
            }
        }
        /// <summary>
        /// Cuenta de usuario en el directorio activo, de uso interno
        /// </summary>
        public string DomainUser { get; set; }
        /// <summary>
        /// Correo del usuario
        /// </summary>
        public string Correo { get; set; }
        /// <summary>
        /// Foto del usuario
        /// </summary>
        public FileInfo Foto { get; set; }
        public int IdRol { get; set; }
        /// <summary>
        /// Datos de la persona a la que pertenece el usuario
        /// </summary>
        public PersonaInfo Persona { get; set; }
        /// <summary>
        /// Id de la persona
        /// </summary>
        [Entity(typeof(PersonaService), typeof(PersonaInfo))]
        public int IdPersona { get { return _IdPersona; } }
        /// <summary>
        /// Para saber si es el usuario Administrador
        /// </summary>
        public bool IsAdministrator { get { return _IsAdministrator; } }
        /// <summary>
        /// Lista de grupos a los que pertenece el usuario
        /// </summary>
        [JsonProperty]
        public List<GrupoItem> Grupos { get; internal set; }
        /// <summary>
        /// Like Grupos, only this assembly can replace the list; outside code can still add to or
        /// remove from it.
        /// </summary>
        public List<EmpresaItem> Empresas { get; internal set; }
        public List<SucursalItem> Sucursales { get; internal set; }
    }
}

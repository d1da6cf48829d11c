using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Miratix.Kernel.Security
{    
    /// <summary>
    /// Esta clase contiene la información de la sesión que ha iniciado un usuario
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class SessionInfo
    {
        //El SessionID se recibe del Cliente y el servidor Administra un collecion indexada por SessionID
        public Guid SessionID { get; private set; }
        //Almacena la información del usuario que inició sesión
        public UsuarioInfo User { get; internal set; }
        //Indica el nombre de la estación de trabajo sobre la que se realizará la sesión
        public string WorkStation { get; internal set; }
        //Indica la fecha y hora (dependiendo del huso horario) del cliente (workstation) que solicitó la sesión
        public DateTimeOffset BusinessDate { get; internal set; }
        //Indica la fecha y hora (dependiendo del huso horario) en la que se inició la sesión
        public DateTimeOffset LoginDate { get; internal set; }
        //Indica la fecha y hora (dependiendo del huso horario) en la que expira la sesión
        public DateTimeOffset ExpirationDate { get; internal set; }
        //Diferencia horaria del GTM del SO Cliente (workstation)
        public int TimezoneOffset { get; internal set; }

        /// <summary>
        /// Internal, so new sessions are created only inside this assembly. Defaults make a fresh
        /// object usable before CreateSession overrides WorkStation and TimezoneOffset.
        /// </summary>
        internal SessionInfo()
        {
            SessionID = Guid.NewGuid();//Facilitar que el cliente no tenga que llamar a este método inmediatamente
            User = new UsuarioInfo();
            LoginDate = DateTimeOffset.UtcNow;
            // Whole hours of the server zone's base offset, ignoring daylight saving. For example,
            // a +05:30 zone gives 5.
            TimezoneOffset = TimeZoneInfo.Local.BaseUtcOffset.Hours;
            // Expiration is Server.SessionTimeout minutes from now. With a timeout of 0 it falls
            // at login time.
            ExpirationDate = DateTimeOffset.UtcNow.AddMinutes(Server.SessionTimeout);
            WorkStation = String.Empty;
            BusinessDate = DateTimeOffset.UtcNow;
        }

        public SessionInfo(String json)
        {                                                
            // Reverses GetJSON, so the field names must match the serialized property names. A
            // missing field makes this constructor throw.
            JObject oSessionInfo = JObject.Parse(json);
            SessionID = (Guid)oSessionInfo["SessionID"];
            LoginDate = (DateTimeOffset)oSessionInfo["LoginDate"];
            BusinessDate = (DateTimeOffset)oSessionInfo["BusinessDate"];
            ExpirationDate = (DateTimeOffset)oSessionInfo["ExpirationDate"];
            WorkStation = oSessionInfo["WorkStation"].ToString();
            TimezoneOffset = (int)oSessionInfo["TimezoneOffset"];
            String jsonUser = oSessionInfo["User"].ToString();
            User = JsonConvert.DeserializeObject<UsuarioInfo>(jsonUser);            
        }

        public string GetJSON()
        {            
            // OptOut serializes every public property, including User and its Password, so callers
            // clear Password before sending.
            return JsonConvert.SerializeObject(this);
        }
    }
}

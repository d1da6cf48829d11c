/*
 * Pairs a core employee record with the session it was looked up under, so one JSON-serializable
 * object carries both.
 */
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.Security;

using Newtonsoft.Json;


namespace FensaLin.Custom.RH
{
    [JsonObject(MemberSerialization.OptOut)] 
    public class EmpleadoInfo
    {
        public Miratix.Business.RH.EmpleadoInfo Empleado { get; set; }
        public SessionInfo Session { get; set; }

        
    }
}

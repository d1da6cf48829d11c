#pragma warning disable 1591

namespace Miratix.Business.Contabilidad.Digibox.AceptacionRechazo {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AceptacionRechazoSoapClient : System.ServiceModel.ClientBase<AceptacionRechazoSoap>, AceptacionRechazoSoap {
        
        public AceptacionRechazoSoapClient() {
        }

        public AceptacionRechazoSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public AcuseAceptacionRechazo ProcesarRespuestaAceptacionRechazo(string CSDCer, string CSDKey, string password, string rfcReceptor, string[] UUIDs, bool aceptacion, string tokenAutenticacion) {
            return base.Channel.ProcesarRespuestaAceptacionRechazo(CSDCer, CSDKey, password, rfcReceptor, UUIDs, aceptacion, tokenAutenticacion);
        }

        public System.Threading.Tasks.Task<AcuseAceptacionRechazo> ProcesarRespuestaAceptacionRechazoAsync(string CSDCer, string CSDKey, string password, string rfcReceptor, string[] UUIDs, bool aceptacion, string tokenAutenticacion) {
            return base.Channel.ProcesarRespuestaAceptacionRechazoAsync(CSDCer, CSDKey, password, rfcReceptor, UUIDs, aceptacion, tokenAutenticacion);
        }

        public AcusePeticionesPendientes ObtenerPeticionesPendientes(string rfcReceptor, string tokenAutenticacion) {
            return base.Channel.ObtenerPeticionesPendientes(rfcReceptor, tokenAutenticacion);
        }

        public System.Threading.Tasks.Task<AcusePeticionesPendientes> ObtenerPeticionesPendientesAsync(string rfcReceptor, string tokenAutenticacion) {
            return base.Channel.ObtenerPeticionesPendientesAsync(rfcReceptor, tokenAutenticacion);
        }
    }
}
#pragma warning restore 1591

#pragma warning disable 1591

namespace Miratix.Business.Contabilidad.Digibox.Cancelacion {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class wsCancelacionSoapClient : System.ServiceModel.ClientBase<Miratix.Business.Contabilidad.Digibox.Cancelacion.wsCancelacionSoap>, Miratix.Business.Contabilidad.Digibox.Cancelacion.wsCancelacionSoap {

        public wsCancelacionSoapClient() {
        }

        public wsCancelacionSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string CancelarCSD(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarCSD(CSDCer, CSDKey, password, RFCEmisor, UUIDs, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<string> CancelarCSDAsync(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarCSDAsync(CSDCer, CSDKey, password, RFCEmisor, UUIDs, tokenAutenticacion);
        }
        
        public string CancelarPEM(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarPEM(PEMCer, PEMKey, RFCEmisor, UUIDs, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<string> CancelarPEMAsync(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarPEMAsync(PEMCer, PEMKey, RFCEmisor, UUIDs, tokenAutenticacion);
        }
        
        public Miratix.Business.Contabilidad.Digibox.Cancelacion.Acuse Cancelar(Miratix.Business.Contabilidad.Digibox.Cancelacion.Cancelacion cancelacion, string tokenAutenticacion) {
            return base.Channel.Cancelar(cancelacion, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Cancelacion.Acuse> CancelarAsync(Miratix.Business.Contabilidad.Digibox.Cancelacion.Cancelacion cancelacion, string tokenAutenticacion) {
            return base.Channel.CancelarAsync(cancelacion, tokenAutenticacion);
        }
        
        public string CancelarCSDV2(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarCSDV2(CSDCer, CSDKey, password, RFCEmisor, UUIDs, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<string> CancelarCSDV2Async(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarCSDV2Async(CSDCer, CSDKey, password, RFCEmisor, UUIDs, tokenAutenticacion);
        }
        
        public string CancelarPEMV2(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarPEMV2(PEMCer, PEMKey, RFCEmisor, UUIDs, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<string> CancelarPEMV2Async(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion) {
            return base.Channel.CancelarPEMV2Async(PEMCer, PEMKey, RFCEmisor, UUIDs, tokenAutenticacion);
        }
        
        public Miratix.Business.Contabilidad.Digibox.Cancelacion.Acuse CancelarV2(Miratix.Business.Contabilidad.Digibox.Cancelacion.Cancelacion cancelacion, string tokenAutenticacion) {
            return base.Channel.CancelarV2(cancelacion, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Cancelacion.Acuse> CancelarV2Async(Miratix.Business.Contabilidad.Digibox.Cancelacion.Cancelacion cancelacion, string tokenAutenticacion) {
            return base.Channel.CancelarV2Async(cancelacion, tokenAutenticacion);
        }
        
        public Miratix.Business.Contabilidad.Digibox.Cancelacion.ConsultaRelacionados ProcesarRespuestaConsultaRelacionado(string CSDCer, string CSDKey, string password, string rfcReceptor, string UUID, string tokenAutenticacion) {
            return base.Channel.ProcesarRespuestaConsultaRelacionado(CSDCer, CSDKey, password, rfcReceptor, UUID, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Cancelacion.ConsultaRelacionados> ProcesarRespuestaConsultaRelacionadoAsync(string CSDCer, string CSDKey, string password, string rfcReceptor, string UUID, string tokenAutenticacion) {
            return base.Channel.ProcesarRespuestaConsultaRelacionadoAsync(CSDCer, CSDKey, password, rfcReceptor, UUID, tokenAutenticacion);
        }
    }
}
#pragma warning restore 1591

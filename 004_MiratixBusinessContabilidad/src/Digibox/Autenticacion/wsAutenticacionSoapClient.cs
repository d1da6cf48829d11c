#pragma warning disable 1591

namespace Miratix.Business.Contabilidad.Digibox.Autenticacion {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class wsAutenticacionSoapClient : System.ServiceModel.ClientBase<Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap>, Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap {
        
        public wsAutenticacionSoapClient() {
        }

        public wsAutenticacionSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoResponse Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap.AutenticarBasico(Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoRequest request) {
            return base.Channel.AutenticarBasico(request);
        }
        
        public string AutenticarBasico(string usuario, string password) {
            Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoRequest inValue = new Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoRequest();
            inValue.Body = new Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoResponse retVal = ((Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap)(this)).AutenticarBasico(inValue);
            return retVal.Body.AutenticarBasicoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoResponse> Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap.AutenticarBasicoAsync(Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoRequest request) {
            return base.Channel.AutenticarBasicoAsync(request);
        }
        
        public System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoResponse> AutenticarBasicoAsync(string usuario, string password) {
            Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoRequest inValue = new Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoRequest();
            inValue.Body = new Miratix.Business.Contabilidad.Digibox.Autenticacion.AutenticarBasicoRequestBody();
            inValue.Body.usuario = usuario;
            inValue.Body.password = password;
            return ((Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap)(this)).AutenticarBasicoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaResponse Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap.TokenCambioContraseña(Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaRequest request) {
            return base.Channel.TokenCambioContraseña(request);
        }
        
        public string TokenCambioContraseña(string apiKey, string email) {
            Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaRequest inValue = new Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaRequest();
            inValue.Body = new Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaRequestBody();
            inValue.Body.apiKey = apiKey;
            inValue.Body.email = email;
            Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaResponse retVal = ((Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap)(this)).TokenCambioContraseña(inValue);
            return retVal.Body.TokenCambioContraseñaResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaResponse> Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap.TokenCambioContraseñaAsync(Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaRequest request) {
            return base.Channel.TokenCambioContraseñaAsync(request);
        }
        
        public System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaResponse> TokenCambioContraseñaAsync(string apiKey, string email) {
            Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaRequest inValue = new Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaRequest();
            inValue.Body = new Miratix.Business.Contabilidad.Digibox.Autenticacion.TokenCambioContraseñaRequestBody();
            inValue.Body.apiKey = apiKey;
            inValue.Body.email = email;
            return ((Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap)(this)).TokenCambioContraseñaAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaResponse Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap.CambioContraseña(Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaRequest request) {
            return base.Channel.CambioContraseña(request);
        }
        
        public void CambioContraseña(string token, string newPassword) {
            Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaRequest inValue = new Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaRequest();
            inValue.Body = new Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaRequestBody();
            inValue.Body.token = token;
            inValue.Body.newPassword = newPassword;
            Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaResponse retVal = ((Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap)(this)).CambioContraseña(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaResponse> Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap.CambioContraseñaAsync(Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaRequest request) {
            return base.Channel.CambioContraseñaAsync(request);
        }
        
        public System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaResponse> CambioContraseñaAsync(string token, string newPassword) {
            Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaRequest inValue = new Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaRequest();
            inValue.Body = new Miratix.Business.Contabilidad.Digibox.Autenticacion.CambioContraseñaRequestBody();
            inValue.Body.token = token;
            inValue.Body.newPassword = newPassword;
            return ((Miratix.Business.Contabilidad.Digibox.Autenticacion.wsAutenticacionSoap)(this)).CambioContraseñaAsync(inValue);
        }
    }
}
#pragma warning restore 1591

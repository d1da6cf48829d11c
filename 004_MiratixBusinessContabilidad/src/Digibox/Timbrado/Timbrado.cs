namespace Miratix.Business.Contabilidad.Digibox.Timbrado {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TimbrarCFDI", WrapperNamespace="http://digibox.com/", IsWrapped=true)]
    public class TimbrarCFDIRequest
    {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.sat.gob.mx/cfd/3", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.sat.gob.mx/cfd/3")]
        public Miratix.Business.Contabilidad.Digibox.Timbrado.comprobante comprobante;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://digibox.com/", Order=1)]
        public string tokenAutenticacion;
        
        public TimbrarCFDIRequest() {
        }
        
        public TimbrarCFDIRequest(Miratix.Business.Contabilidad.Digibox.Timbrado.comprobante comprobante, string tokenAutenticacion) {
            this.comprobante = comprobante;
            this.tokenAutenticacion = tokenAutenticacion;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class wsTimbradoSoapClient : System.ServiceModel.ClientBase<Miratix.Business.Contabilidad.Digibox.Timbrado.wsTimbradoSoap>, Miratix.Business.Contabilidad.Digibox.Timbrado.wsTimbradoSoap {
        
        public wsTimbradoSoapClient() {
        }

        public wsTimbradoSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIResponse Miratix.Business.Contabilidad.Digibox.Timbrado.wsTimbradoSoap.TimbrarCFDI(Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIRequest request) {
            return base.Channel.TimbrarCFDI(request);
        }
        
        public Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIResult TimbrarCFDI(Miratix.Business.Contabilidad.Digibox.Timbrado.comprobante comprobante, string tokenAutenticacion) {
            Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIRequest inValue = new Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIRequest();
            inValue.comprobante = comprobante;
            inValue.tokenAutenticacion = tokenAutenticacion;
            Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIResponse retVal = ((Miratix.Business.Contabilidad.Digibox.Timbrado.wsTimbradoSoap)(this)).TimbrarCFDI(inValue);
            return retVal.TimbrarCFDIResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIResponse> Miratix.Business.Contabilidad.Digibox.Timbrado.wsTimbradoSoap.TimbrarCFDIAsync(Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIRequest request) {
            return base.Channel.TimbrarCFDIAsync(request);
        }
        
        public System.Threading.Tasks.Task<Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIResponse> TimbrarCFDIAsync(Miratix.Business.Contabilidad.Digibox.Timbrado.comprobante comprobante, string tokenAutenticacion) {
            Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIRequest inValue = new Miratix.Business.Contabilidad.Digibox.Timbrado.TimbrarCFDIRequest();
            inValue.comprobante = comprobante;
            inValue.tokenAutenticacion = tokenAutenticacion;
            return ((Miratix.Business.Contabilidad.Digibox.Timbrado.wsTimbradoSoap)(this)).TimbrarCFDIAsync(inValue);
        }
        
        public string TimbrarXML(string xmlComprobante, string tokenAutenticacion) {
            return base.Channel.TimbrarXML(xmlComprobante, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<string> TimbrarXMLAsync(string xmlComprobante, string tokenAutenticacion) {
            return base.Channel.TimbrarXMLAsync(xmlComprobante, tokenAutenticacion);
        }
        
        public string TimbrarXMLV2(string xmlComprobante, string tokenAutenticacion) {
            return base.Channel.TimbrarXMLV2(xmlComprobante, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<string> TimbrarXMLV2Async(string xmlComprobante, string tokenAutenticacion) {
            return base.Channel.TimbrarXMLV2Async(xmlComprobante, tokenAutenticacion);
        }
        
        public string[] TimbrarXMLV3(string xmlComprobante, string tokenAutenticacion, string formato) {
            return base.Channel.TimbrarXMLV3(xmlComprobante, tokenAutenticacion, formato);
        }
        
        public System.Threading.Tasks.Task<string[]> TimbrarXMLV3Async(string xmlComprobante, string tokenAutenticacion, string formato) {
            return base.Channel.TimbrarXMLV3Async(xmlComprobante, tokenAutenticacion, formato);
        }
        
        public string[] TimbarYObtenerQR(string xmlComprobante, string tokenAutenticacion) {
            return base.Channel.TimbarYObtenerQR(xmlComprobante, tokenAutenticacion);
        }
        
        public System.Threading.Tasks.Task<string[]> TimbarYObtenerQRAsync(string xmlComprobante, string tokenAutenticacion) {
            return base.Channel.TimbarYObtenerQRAsync(xmlComprobante, tokenAutenticacion);
        }
    }
}

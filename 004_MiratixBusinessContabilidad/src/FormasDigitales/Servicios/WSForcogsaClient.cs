namespace Miratix.Business.Contabilidad.FormasDigitales.Servicios
{
    using System.Diagnostics;

    [System.Diagnostics.DebuggerStepThrough]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public class WSForcogsaClient : System.ServiceModel.ClientBase<WSForcogsa>, WSForcogsa
    {

        public WSForcogsaClient()
        {
        }

        public WSForcogsaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Cancelacion_2Response WSForcogsa.Cancelacion_2(Cancelacion_2Request request)
        {
            return base.Channel.Cancelacion_2(request);
        }

        public wsCancelacionResponse Cancelacion_2(string rfcEmisor, string fecha, string[] folios, SignatureType signatureType, string token)
        {
            Cancelacion_2Request inValue = new Cancelacion_2Request();
            inValue.rfcEmisor = rfcEmisor;
            inValue.fecha = fecha;
            inValue.folios = folios;
            inValue.signatureType = signatureType;
            inValue.token = token;
            Cancelacion_2Response retVal = ((WSForcogsa)(this)).Cancelacion_2(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Cancelacion_2Response> WSForcogsa.Cancelacion_2Async(Cancelacion_2Request request)
        {
            return base.Channel.Cancelacion_2Async(request);
        }

        public System.Threading.Tasks.Task<Cancelacion_2Response> Cancelacion_2Async(string rfcEmisor, string fecha, string[] folios, SignatureType signatureType, string token)
        {
            Cancelacion_2Request inValue = new Cancelacion_2Request();
            inValue.rfcEmisor = rfcEmisor;
            inValue.fecha = fecha;
            inValue.folios = folios;
            inValue.signatureType = signatureType;
            inValue.token = token;
            return ((WSForcogsa)(this)).Cancelacion_2Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Cancelacion_1Response WSForcogsa.Cancelacion_1(Cancelacion_1Request request)
        {
            return base.Channel.Cancelacion_1(request);
        }

        public wsCancelacionResponse Cancelacion_1(string rfcEmisor, string fecha, string[] folios, byte[] publicKey, byte[] privateKey, string password, string token)
        {
            Cancelacion_1Request inValue = new Cancelacion_1Request();
            inValue.rfcEmisor = rfcEmisor;
            inValue.fecha = fecha;
            inValue.folios = folios;
            inValue.publicKey = publicKey;
            inValue.privateKey = privateKey;
            inValue.password = password;
            inValue.token = token;
            Cancelacion_1Response retVal = ((WSForcogsa)(this)).Cancelacion_1(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Cancelacion_1Response> WSForcogsa.Cancelacion_1Async(Cancelacion_1Request request)
        {
            return base.Channel.Cancelacion_1Async(request);
        }

        public System.Threading.Tasks.Task<Cancelacion_1Response> Cancelacion_1Async(string rfcEmisor, string fecha, string[] folios, byte[] publicKey, byte[] privateKey, string password, string token)
        {
            Cancelacion_1Request inValue = new Cancelacion_1Request();
            inValue.rfcEmisor = rfcEmisor;
            inValue.fecha = fecha;
            inValue.folios = folios;
            inValue.publicKey = publicKey;
            inValue.privateKey = privateKey;
            inValue.password = password;
            inValue.token = token;
            return ((WSForcogsa)(this)).Cancelacion_1Async(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AutenticarResponse WSForcogsa.Autenticar(AutenticarRequest request)
        {
            return base.Channel.Autenticar(request);
        }

        public wsAutenticarResponse Autenticar(string usuario, string contrasena)
        {
            AutenticarRequest inValue = new AutenticarRequest();
            inValue.usuario = usuario;
            inValue.contrasena = contrasena;
            AutenticarResponse retVal = ((WSForcogsa)(this)).Autenticar(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AutenticarResponse> WSForcogsa.AutenticarAsync(AutenticarRequest request)
        {
            return base.Channel.AutenticarAsync(request);
        }

        public System.Threading.Tasks.Task<AutenticarResponse> AutenticarAsync(string usuario, string contrasena)
        {
            AutenticarRequest inValue = new AutenticarRequest();
            inValue.usuario = usuario;
            inValue.contrasena = contrasena;
            return ((WSForcogsa)(this)).AutenticarAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        TimbrarResponse WSForcogsa.Timbrar(TimbrarRequest request)
        {
            return base.Channel.Timbrar(request);
        }

        public wsTimbradoResponse Timbrar(string cfd, string token)
        {
            TimbrarRequest inValue = new TimbrarRequest();
            inValue.cfd = cfd;
            inValue.token = token;
            TimbrarResponse retVal = ((WSForcogsa)(this)).Timbrar(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<TimbrarResponse> WSForcogsa.TimbrarAsync(TimbrarRequest request)
        {
            return base.Channel.TimbrarAsync(request);
        }

        public System.Threading.Tasks.Task<TimbrarResponse> TimbrarAsync(string cfd, string token)
        {
            TimbrarRequest inValue = new TimbrarRequest();
            inValue.cfd = cfd;
            inValue.token = token;
            return ((WSForcogsa)(this)).TimbrarAsync(inValue);
        }
    }
}

using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Serialization;
namespace Miratix.Business.Contabilidad.Digibox.Autenticacion
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://digibox.com/", ConfigurationName="Digibox.Autenticacion.wsAutenticacionSoap")]
    public interface wsAutenticacionSoap
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/AutenticarBasico", ReplyAction="*")]
        AutenticarBasicoResponse AutenticarBasico(AutenticarBasicoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/AutenticarBasico", ReplyAction="*")]
        System.Threading.Tasks.Task<AutenticarBasicoResponse> AutenticarBasicoAsync(AutenticarBasicoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/TokenCambioContraseña", ReplyAction="*")]
        TokenCambioContraseñaResponse TokenCambioContraseña(TokenCambioContraseñaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/TokenCambioContraseña", ReplyAction="*")]
        System.Threading.Tasks.Task<TokenCambioContraseñaResponse> TokenCambioContraseñaAsync(TokenCambioContraseñaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CambioContraseña", ReplyAction="*")]
        CambioContraseñaResponse CambioContraseña(CambioContraseñaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CambioContraseña", ReplyAction="*")]
        System.Threading.Tasks.Task<CambioContraseñaResponse> CambioContraseñaAsync(CambioContraseñaRequest request);
    }
}

namespace Miratix.Business.Contabilidad.VelbeTia
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://www.timbrado.example/", ConfigurationName = "VelbeTia.ServiceSoap")]
    public interface ServiceSoap
    {
        // CODEGEN: Generating message contract since the wrapper name (IniciarSesion) of message IniciarSesionRequest does not match the default value (IniciarSesion)
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.timbrado.example/IniciarSesion", ReplyAction = "*")]
        IniciarSesionResponse IniciarSesion(IniciarSesionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.timbrado.example/IniciarSesion", ReplyAction = "*")]
        System.Threading.Tasks.Task<IniciarSesionResponse> IniciarSesionAsync(IniciarSesionRequest request);

        // CODEGEN: Generating message contract since the wrapper name (Timbrar) of message TimbrarRequest does not match the default value (Timbrar)
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.timbrado.example/Timbrar", ReplyAction = "*")]
        TimbrarResponse Timbrar(TimbrarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.timbrado.example/Timbrar", ReplyAction = "*")]
        System.Threading.Tasks.Task<TimbrarResponse> TimbrarAsync(TimbrarRequest request);

        // CODEGEN: Generating message contract since the wrapper name (Cancelar) of message CancelarRequest does not match the default value (Cancelar)
        [System.ServiceModel.OperationContractAttribute(Action = "http://www.timbrado.example/Cancelar", ReplyAction = "*")]
        CancelarResponse Cancelar(CancelarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://www.timbrado.example/Cancelar", ReplyAction = "*")]
        System.Threading.Tasks.Task<CancelarResponse> CancelarAsync(CancelarRequest request);
    }
}

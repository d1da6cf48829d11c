namespace Miratix.Business.Contabilidad.FormasDigitales.Servicios
{
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://wservicios/", ConfigurationName="FormasDigitales.Servicios.WSForcogsa")]
    public interface WSForcogsa
    {

        [System.ServiceModel.OperationContractAttribute(Action="http://wservicios/WSForcogsa/Cancelacion_2Request", ReplyAction="http://wservicios/WSForcogsa/Cancelacion_2Response")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Cancelacion_2Response Cancelacion_2(Cancelacion_2Request request);

        [System.ServiceModel.OperationContractAttribute(Action="http://wservicios/WSForcogsa/Cancelacion_2Request", ReplyAction="http://wservicios/WSForcogsa/Cancelacion_2Response")]
        System.Threading.Tasks.Task<Cancelacion_2Response> Cancelacion_2Async(Cancelacion_2Request request);

        [System.ServiceModel.OperationContractAttribute(Action="http://wservicios/WSForcogsa/Cancelacion_1Request", ReplyAction="http://wservicios/WSForcogsa/Cancelacion_1Response")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        Cancelacion_1Response Cancelacion_1(Cancelacion_1Request request);

        [System.ServiceModel.OperationContractAttribute(Action="http://wservicios/WSForcogsa/Cancelacion_1Request", ReplyAction="http://wservicios/WSForcogsa/Cancelacion_1Response")]
        System.Threading.Tasks.Task<Cancelacion_1Response> Cancelacion_1Async(Cancelacion_1Request request);

        [System.ServiceModel.OperationContractAttribute(Action="http://wservicios/WSForcogsa/AutenticarRequest", ReplyAction="http://wservicios/WSForcogsa/AutenticarResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        AutenticarResponse Autenticar(AutenticarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://wservicios/WSForcogsa/AutenticarRequest", ReplyAction="http://wservicios/WSForcogsa/AutenticarResponse")]
        System.Threading.Tasks.Task<AutenticarResponse> AutenticarAsync(AutenticarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://wservicios/WSForcogsa/TimbrarRequest", ReplyAction="http://wservicios/WSForcogsa/TimbrarResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        TimbrarResponse Timbrar(TimbrarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://wservicios/WSForcogsa/TimbrarRequest", ReplyAction="http://wservicios/WSForcogsa/TimbrarResponse")]
        System.Threading.Tasks.Task<TimbrarResponse> TimbrarAsync(TimbrarRequest request);
    }
}

namespace Miratix.Business.Contabilidad.Certus.Timbrado
{
    using System;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://cfdi.ws2.facturehoy.certus.com/", ConfigurationName="Certus.Timbrado.WsEmisionTimbrado")]
    public interface WsEmisionTimbrado
    {

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        EmitirTimbrarResponse EmitirTimbrar(EmitirTimbrarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarResponse")]
        System.Threading.Tasks.Task<EmitirTimbrarResponse> EmitirTimbrarAsync(EmitirTimbrarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarPersonalizadoRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarPersonalizadoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        EmitirTimbrarPersonalizadoResponse EmitirTimbrarPersonalizado(EmitirTimbrarPersonalizadoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarPersonalizadoRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarPersonalizadoResponse")]
        System.Threading.Tasks.Task<EmitirTimbrarPersonalizadoResponse> EmitirTimbrarPersonalizadoAsync(EmitirTimbrarPersonalizadoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarTestRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarTestResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        EmitirTimbrarTestResponse EmitirTimbrarTest(EmitirTimbrarTestRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarTestRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/EmitirTimbrarTestResponse")]
        System.Threading.Tasks.Task<EmitirTimbrarTestResponse> EmitirTimbrarTestAsync(EmitirTimbrarTestRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelarRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelarResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        CancelarResponse Cancelar(CancelarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelarRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelarResponse")]
        System.Threading.Tasks.Task<CancelarResponse> CancelarAsync(CancelarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelarCFDIRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelarCFDIResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        CancelarCFDIResponse CancelarCFDI(CancelarCFDIRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelarCFDIRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelarCFDIResponse")]
        System.Threading.Tasks.Task<CancelarCFDIResponse> CancelarCFDIAsync(CancelarCFDIRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/RecuperarAcuseRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/RecuperarAcuseResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        RecuperarAcuseResponse RecuperarAcuse(RecuperarAcuseRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/RecuperarAcuseRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/RecuperarAcuseResponse")]
        System.Threading.Tasks.Task<RecuperarAcuseResponse> RecuperarAcuseAsync(RecuperarAcuseRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/RecuperarAcuseCancelacionRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/RecuperarAcuseCancelacionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        RecuperarAcuseCancelacionResponse RecuperarAcuseCancelacion(RecuperarAcuseCancelacionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/RecuperarAcuseCancelacionRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/RecuperarAcuseCancelacionResponse")]
        System.Threading.Tasks.Task<RecuperarAcuseCancelacionResponse> RecuperarAcuseCancelacionAsync(RecuperarAcuseCancelacionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelaOtroPACRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelaOtroPACResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        CancelaOtroPACResponse CancelaOtroPAC(CancelaOtroPACRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelaOtroPACRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsEmisionTimbrado/CancelaOtroPACResponse")]
        System.Threading.Tasks.Task<CancelaOtroPACResponse> CancelaOtroPACAsync(CancelaOtroPACRequest request);
    }
}

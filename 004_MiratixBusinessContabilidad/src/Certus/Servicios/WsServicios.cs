namespace Miratix.Business.Contabilidad.Certus.Servicios
{
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://cfdi.ws2.facturehoy.certus.com/", ConfigurationName="Certus.Servicios.WsServicios")]
    public interface WsServicios
    {

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsServicios/obtenerServiciosRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsServicios/obtenerServiciosResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        obtenerServiciosResponse obtenerServicios(obtenerServiciosRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsServicios/obtenerServiciosRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsServicios/obtenerServiciosResponse")]
        System.Threading.Tasks.Task<obtenerServiciosResponse> obtenerServiciosAsync(obtenerServiciosRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsServicios/obtenerServiciosCanalClienteRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsServicios/obtenerServiciosCanalClienteResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        obtenerServiciosCanalClienteResponse obtenerServiciosCanalCliente(obtenerServiciosCanalClienteRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://cfdi.ws2.facturehoy.certus.com/WsServicios/obtenerServiciosCanalClienteRequest", ReplyAction="http://cfdi.ws2.facturehoy.certus.com/WsServicios/obtenerServiciosCanalClienteResponse")]
        System.Threading.Tasks.Task<obtenerServiciosCanalClienteResponse> obtenerServiciosCanalClienteAsync(obtenerServiciosCanalClienteRequest request);
    }
}

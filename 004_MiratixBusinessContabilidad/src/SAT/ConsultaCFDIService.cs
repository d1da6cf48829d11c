// Proxy cliente del servicio de consulta de estado de CFDI del SAT (código generado faltante).
namespace Miratix.Business.Contabilidad.SAT.Validacion
{
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "SAT.Validacion.IConsultaCFDIService")]
    public interface IConsultaCFDIService
    {
        [OperationContract(Action = "http://tempuri.org/IConsultaCFDIService/Consulta", ReplyAction = "http://tempuri.org/IConsultaCFDIService/ConsultaResponse")]
        Acuse Consulta(string expresionImpresa);
    }

    /// <summary>
    /// Respuesta de la consulta: el código la lee por propiedad (directamente o por nombre) y la serializa con XmlSerializer.
    /// </summary>
    [DataContract(Name = "Acuse", Namespace = "http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio")]
    public class Acuse
    {
        [DataMember]
        public string CodigoEstatus { get; set; }

        [DataMember]
        public string EsCancelable { get; set; }

        [DataMember]
        public string Estado { get; set; }

        [DataMember]
        public string EstatusCancelacion { get; set; }
    }

    public class ConsultaCFDIServiceClient : ClientBase<IConsultaCFDIService>, IConsultaCFDIService
    {
        public ConsultaCFDIServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public Acuse Consulta(string expresionImpresa)
        {
            return base.Channel.Consulta(expresionImpresa);
        }
    }
}

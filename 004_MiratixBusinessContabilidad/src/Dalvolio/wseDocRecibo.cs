// Proxy cliente del servicio web de recepción de CFD de Dalvolio (código generado faltante).
namespace Miratix.Business.Contabilidad.ServicioDalvolio
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [ServiceContract(Namespace = "http://tempuri.org/", ConfigurationName = "ServicioDalvolio.wseDocReciboSoap")]
    public interface wseDocReciboSoap
    {
        /// <summary>
        /// Recibe el XML del comprobante y responde un XML con raíz AckErrorApplication.
        /// </summary>
        [OperationContract(Action = "http://tempuri.org/RecibeCFD", ReplyAction = "*")]
        [XmlSerializerFormat(SupportFaults = true)]
        string RecibeCFD(string xml);
    }

    public class wseDocReciboSoapClient : ClientBase<wseDocReciboSoap>, wseDocReciboSoap
    {
        public wseDocReciboSoapClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string RecibeCFD(string xml)
        {
            return base.Channel.RecibeCFD(xml);
        }
    }
}

using System.Xml.Serialization;

namespace Miratix.Business.Contabilidad.Digibox.Timbrado
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace = "http://digibox.com/", ConfigurationName = "Digibox.Timbrado.wsTimbradoSoap")]
    public interface wsTimbradoSoap
    {

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbrarCFDI", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        TimbrarCFDIResponse TimbrarCFDI(TimbrarCFDIRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbrarCFDI", ReplyAction = "*")]
        System.Threading.Tasks.Task<TimbrarCFDIResponse> TimbrarCFDIAsync(TimbrarCFDIRequest request);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbrarXML", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string TimbrarXML(string xmlComprobante, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbrarXML", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> TimbrarXMLAsync(string xmlComprobante, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbrarXMLV2", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string TimbrarXMLV2(string xmlComprobante, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbrarXMLV2", ReplyAction = "*")]
        System.Threading.Tasks.Task<string> TimbrarXMLV2Async(string xmlComprobante, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbrarXMLV3", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string[] TimbrarXMLV3(string xmlComprobante, string tokenAutenticacion, string formato);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbrarXMLV3", ReplyAction = "*")]
        System.Threading.Tasks.Task<string[]> TimbrarXMLV3Async(string xmlComprobante, string tokenAutenticacion, string formato);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbarYObtenerQR", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults = true)]
        string[] TimbarYObtenerQR(string xmlComprobante, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action = "http://digibox.com/TimbarYObtenerQR", ReplyAction = "*")]
        System.Threading.Tasks.Task<string[]> TimbarYObtenerQRAsync(string xmlComprobante, string tokenAutenticacion);
    }
}

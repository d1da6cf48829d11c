namespace Miratix.Business.Contabilidad.Digibox.Cancelacion
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://digibox.com/", ConfigurationName="Digibox.Cancelacion.wsCancelacionSoap")]
    public interface wsCancelacionSoap
    {

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarCSD", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CancelarCSD(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarCSD", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CancelarCSDAsync(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarPEM", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CancelarPEM(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarPEM", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CancelarPEMAsync(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/Cancelar", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Acuse Cancelar(Cancelacion cancelacion, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/Cancelar", ReplyAction="*")]
        System.Threading.Tasks.Task<Acuse> CancelarAsync(Cancelacion cancelacion, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarCSDV2", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CancelarCSDV2(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarCSDV2", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CancelarCSDV2Async(string CSDCer, string CSDKey, string password, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarPEMV2", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string CancelarPEMV2(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarPEMV2", ReplyAction="*")]
        System.Threading.Tasks.Task<string> CancelarPEMV2Async(string PEMCer, string PEMKey, string RFCEmisor, string[] UUIDs, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarV2", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Acuse CancelarV2(Cancelacion cancelacion, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/CancelarV2", ReplyAction="*")]
        System.Threading.Tasks.Task<Acuse> CancelarV2Async(Cancelacion cancelacion, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/ProcesarRespuestaConsultaRelacionado", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ConsultaRelacionados ProcesarRespuestaConsultaRelacionado(string CSDCer, string CSDKey, string password, string rfcReceptor, string UUID, string tokenAutenticacion);

        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com/ProcesarRespuestaConsultaRelacionado", ReplyAction="*")]
        System.Threading.Tasks.Task<ConsultaRelacionados> ProcesarRespuestaConsultaRelacionadoAsync(string CSDCer, string CSDKey, string password, string rfcReceptor, string UUID, string tokenAutenticacion);
    }
}

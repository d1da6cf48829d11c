namespace Miratix.Business.Contabilidad.Digibox.AceptacionRechazo
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://digibox.com.mx/", ConfigurationName="Digibox.AceptacionRechazo.AceptacionRechazoSoap")]
    public interface AceptacionRechazoSoap
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com.mx/ProcesarRespuestaAceptacionRechazo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AcuseAceptacionRechazo ProcesarRespuestaAceptacionRechazo(string CSDCer, string CSDKey, string password, string rfcReceptor, string[] UUIDs, bool aceptacion, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com.mx/ProcesarRespuestaAceptacionRechazo", ReplyAction="*")]
        System.Threading.Tasks.Task<AcuseAceptacionRechazo> ProcesarRespuestaAceptacionRechazoAsync(string CSDCer, string CSDKey, string password, string rfcReceptor, string[] UUIDs, bool aceptacion, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com.mx/ObtenerPeticionesPendientes", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        AcusePeticionesPendientes ObtenerPeticionesPendientes(string rfcReceptor, string tokenAutenticacion);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://digibox.com.mx/ObtenerPeticionesPendientes", ReplyAction="*")]
        System.Threading.Tasks.Task<AcusePeticionesPendientes> ObtenerPeticionesPendientesAsync(string rfcReceptor, string tokenAutenticacion);
    }
}

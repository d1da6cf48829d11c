// Tipos del servicio de timbrado del PAC Digibox (parte faltante del proxy generado del servicio).
// Sólo TimbrarXML se usa; la operación TimbrarCFDI queda con tipos sin miembros.
namespace Miratix.Business.Contabilidad.Digibox.Timbrado
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.sat.gob.mx/cfd/3")]
    public class comprobante
    {
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://digibox.com/")]
    public class TimbrarCFDIResult
    {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName = "TimbrarCFDIResponse", WrapperNamespace = "http://digibox.com/", IsWrapped = true)]
    public class TimbrarCFDIResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://digibox.com/", Order = 0)]
        public TimbrarCFDIResult TimbrarCFDIResult;
    }
}

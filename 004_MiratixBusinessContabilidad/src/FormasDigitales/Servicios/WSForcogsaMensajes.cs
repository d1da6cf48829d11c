// Mensajes y tipos del servicio WSForcogsa del PAC Formas Digitales (parte faltante del proxy generado del servicio).
namespace Miratix.Business.Contabilidad.FormasDigitales.Servicios
{
    using System.ServiceModel;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    /// <summary>
    /// Wrapped contract: usuario and contrasena are written as child elements inside an Autenticar
    /// wrapper element, in the Order given.
    /// </summary>
    [MessageContract(WrapperName = "Autenticar", WrapperNamespace = "http://wservicios/", IsWrapped = true)]
    public class AutenticarRequest
    {
        /// <summary>
        /// Form Unqualified writes the child element without a namespace, while the wrapper keeps
        /// the namespace set on the contract. Every member in this file follows that rule.
        /// </summary>
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string usuario;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 1)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string contrasena;
    }

    [MessageContract(WrapperName = "AutenticarResponse", WrapperNamespace = "http://wservicios/", IsWrapped = true)]
    public class AutenticarResponse
    {
        /// <summary>
        /// The @ lets the keyword serve as a field name, so the element read is named return; its
        /// content maps onto wsAutenticarResponse, which holds a single token string.
        /// </summary>
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public wsAutenticarResponse @return;
    }

    /// <summary>
    /// Inside the Timbrar wrapper, cfd is written first and token second.
    /// </summary>
    [MessageContract(WrapperName = "Timbrar", WrapperNamespace = "http://wservicios/", IsWrapped = true)]
    public class TimbrarRequest
    {
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string cfd;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 1)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string token;
    }

    [MessageContract(WrapperName = "TimbrarResponse", WrapperNamespace = "http://wservicios/", IsWrapped = true)]
    public class TimbrarResponse
    {
        /// <summary>
        /// The return element's unqualified children cfdi, codigo and mensaje are read into
        /// wsTimbradoResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public wsTimbradoResponse @return;
    }

    /// <summary>
    /// This request sends the key pair and password itself; Cancelacion_2 below sends a
    /// SignatureType in their place and otherwise has the same rfcEmisor, fecha, folios and token.
    /// </summary>
    [MessageContract(WrapperName = "Cancelacion_1", WrapperNamespace = "http://wservicios/", IsWrapped = true)]
    public class Cancelacion_1Request
    {
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string rfcEmisor;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 1)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string fecha;

        /// <summary>
        /// XmlElement on an array writes one folios element per item with no enclosing array
        /// element, so a null or empty array writes no folios element at all.
        /// </summary>
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 2)]
        [XmlElement("folios", Form = XmlSchemaForm.Unqualified)]
        public string[] folios;

        /// <summary>
        /// DataType base64Binary makes XmlSerializer write the byte array as Base64 text;
        /// privateKey below is encoded the same way.
        /// </summary>
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 3)]
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "base64Binary")]
        public byte[] publicKey;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 4)]
        [XmlElement(Form = XmlSchemaForm.Unqualified, DataType = "base64Binary")]
        public byte[] privateKey;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 5)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string password;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 6)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string token;
    }

    /// <summary>
    /// Both cancellation operations return the same wsCancelacionResponse type inside return.
    /// </summary>
    [MessageContract(WrapperName = "Cancelacion_1Response", WrapperNamespace = "http://wservicios/", IsWrapped = true)]
    public class Cancelacion_1Response
    {
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public wsCancelacionResponse @return;
    }

    [MessageContract(WrapperName = "Cancelacion_2", WrapperNamespace = "http://wservicios/", IsWrapped = true)]
    public class Cancelacion_2Request
    {
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string rfcEmisor;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 1)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string fecha;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 2)]
        [XmlElement("folios", Form = XmlSchemaForm.Unqualified)]
        public string[] folios;

        /// <summary>
        /// XmlSerializer writes an enum member by its name, so this element's text is the member
        /// name.
        /// </summary>
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 3)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public SignatureType signatureType;

        [MessageBodyMember(Namespace = "http://wservicios/", Order = 4)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string token;
    }

    [MessageContract(WrapperName = "Cancelacion_2Response", WrapperNamespace = "http://wservicios/", IsWrapped = true)]
    public class Cancelacion_2Response
    {
        [MessageBodyMember(Namespace = "http://wservicios/", Order = 0)]
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public wsCancelacionResponse @return;
    }

    /// <summary>
    /// Tipo de firma de Cancelacion_2 (operación que el código no usa; sus valores no aparecen en él). XmlSerializer no
    /// acepta un enum sin valores, y sin él no se arma ninguna operación del cliente: el único valor es el CSD del emisor.
    /// </summary>
    [XmlType(Namespace = "http://wservicios/")]
    public enum SignatureType
    {
        CSD
    }

    /// <summary>
    /// The plain XML types below map their property names onto unqualified child elements of
    /// return.
    /// </summary>
    [XmlType(Namespace = "http://wservicios/")]
    public class wsAutenticarResponse
    {
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string token { get; set; }
    }

    [XmlType(Namespace = "http://wservicios/")]
    public class wsTimbradoResponse
    {
        /// <summary>
        /// These are three independent string elements, and any one missing from the reply stays
        /// null.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string cfdi { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string codigo { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string mensaje { get; set; }
    }

    [XmlType(Namespace = "http://wservicios/")]
    public class wsCancelacionResponse
    {
        /// <summary>
        /// The acuse element is the only value mapped from a cancellation reply; it stays null if
        /// the service omits it.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string acuse { get; set; }
    }
}

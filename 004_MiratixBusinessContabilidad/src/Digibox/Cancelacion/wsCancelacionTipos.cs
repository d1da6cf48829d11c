// Tipos del servicio de cancelación del PAC Digibox (parte faltante del proxy generado del servicio).
// El código no lee miembros de estos tipos: el acuse sólo se vuelve a serializar como XML para guardarlo,
// así que conservan tal cual los elementos y atributos que el servicio envía.
namespace Miratix.Business.Contabilidad.Digibox.Cancelacion
{
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://digibox.com/")]
    public class Cancelacion
    {
        [System.Xml.Serialization.XmlAnyElementAttribute]
        public System.Xml.XmlElement[] Any;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://digibox.com/")]
    public class Acuse
    {
        [System.Xml.Serialization.XmlAnyElementAttribute]
        public System.Xml.XmlElement[] Any;

        [System.Xml.Serialization.XmlAnyAttributeAttribute]
        public System.Xml.XmlAttribute[] AnyAttr;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://digibox.com/")]
    public class ConsultaRelacionados
    {
        [System.Xml.Serialization.XmlAnyElementAttribute]
        public System.Xml.XmlElement[] Any;

        [System.Xml.Serialization.XmlAnyAttributeAttribute]
        public System.Xml.XmlAttribute[] AnyAttr;
    }
}

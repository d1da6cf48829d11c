// Tipos del servicio de aceptación/rechazo de cancelaciones del PAC Digibox (parte faltante del proxy generado).
namespace Miratix.Business.Contabilidad.Digibox.AceptacionRechazo
{
    /// <summary>
    /// Acuse que sólo se vuelve a serializar como XML para guardarlo: conserva los elementos y atributos recibidos.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://digibox.com.mx/")]
    public class AcuseAceptacionRechazo
    {
        [System.Xml.Serialization.XmlAnyElementAttribute]
        public System.Xml.XmlElement[] Any;

        [System.Xml.Serialization.XmlAnyAttributeAttribute]
        public System.Xml.XmlAttribute[] AnyAttr;
    }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://digibox.com.mx/")]
    public class AcusePeticionesPendientes
    {
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public string CodEstatus { get; set; }

        [System.Xml.Serialization.XmlArrayAttribute(Order = 1)]
        [System.Xml.Serialization.XmlArrayItemAttribute("string")]
        public string[] UUID { get; set; }
    }
}

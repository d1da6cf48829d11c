/*
 * Base for classes that fill an ImpuestosLocalesInfo from a comprobante XML document, using one
 * stored namespace manager for their XPath queries.
 */
using System.Xml;

namespace Miratix.Business.Contabilidad
{
    public abstract class ImpuestosLocalesConverter
    {
        protected XmlNamespaceManager NamespaceManager;
        public  ImpuestosLocalesConverter(XmlNamespaceManager nsManager)
        {
            NamespaceManager = nsManager;
        }


        public abstract void CargarImpuestos(ImpuestosLocalesInfo impuestosLocales, XmlDocument xmlComprobante);
    }
}

/*
 * Reads the local taxes complement of a comprobante XML document into an ImpuestosLocalesInfo. The
 * constructor registers the implocal prefix on the same namespace manager the base class keeps.
 * The caller must already have registered the cfd prefix there before CargarImpuestos runs its
 * XPath queries. Transferred entries are read first, then withheld ones, and both are appended to
 * the lists already in the info object.
 */
using System.Xml;

namespace Miratix.Business.Contabilidad
{
    public class ImpuestosLocalesConverter_1_0 : ImpuestosLocalesConverter
    {
        public ImpuestosLocalesConverter_1_0(XmlNamespaceManager nsManager) : base(nsManager)
        {
            nsManager.AddNamespace("implocal", "http://www.sat.gob.mx/implocal");
        }


        public override void CargarImpuestos(ImpuestosLocalesInfo impuestosLocales, XmlDocument xmlComprobante)
        {        
            // When the complement is absent, nothing is added and no exception is raised.
            XmlElement ImpLoc = (XmlElement) xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/implocal:ImpuestosLocales", NamespaceManager);
            if (ImpLoc != null)
            {
                XmlNodeList xRetenciones = xmlComprobante.SelectNodes(
                "/cfd:Comprobante/cfd:Complemento/implocal:ImpuestosLocales/implocal:TrasladosLocales", NamespaceManager);
                foreach (XmlElement xRetencion in xRetenciones) {
                    ImpuestosLocalesInfo.TrasladoLocal impTrasladoLocal = new ImpuestosLocalesInfo.TrasladoLocal();
                    impTrasladoLocal.Impuesto = xRetencion.GetAttribute("ImpLocTrasladado");
                    // A missing or non-numeric attribute makes decimal.Parse throw a
                    // FormatException, and entries already appended stay in the lists. Parsing
                    // follows the current culture.
                    impTrasladoLocal.Importe = decimal.Parse(xRetencion.GetAttribute("Importe"));
                    impTrasladoLocal.Tasa = decimal.Parse(xRetencion.GetAttribute("TasadeTraslado"));
                    impuestosLocales.Traslados.Add(impTrasladoLocal);
                }

                XmlNodeList xTraslados = xmlComprobante.SelectNodes(
                "/cfd:Comprobante/cfd:Complemento/implocal:ImpuestosLocales/implocal:RetencionesLocales", NamespaceManager);
                foreach (XmlElement xTraslado in xTraslados) {
                    ImpuestosLocalesInfo.RetencionLocal impRetencion = new ImpuestosLocalesInfo.RetencionLocal();
                    impRetencion.Impuesto = xTraslado.GetAttribute("ImpLocRetenido");
                    impRetencion.Importe = decimal.Parse(xTraslado.GetAttribute("Importe"));
                    impRetencion.Tasa = decimal.Parse(xTraslado.GetAttribute("TasadeRetencion"));
                    impuestosLocales.Retenciones.Add(impRetencion);
                }

            }
            
        }
    }
}

/*
 * Turns a fiscal voucher held in an XmlDocument into a ComprobanteFiscalInfo. Convert stores the
 * document in xmlComprobante and then calls six abstract loaders in a fixed order: root, issuer,
 * receiver, relations, concepts and taxes. Subclasses implement the loaders and read from that
 * field and from the NamespaceManager given to the constructor.
 */
using System;
using System.Xml;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public abstract class ComprobanteConverter 
    {
        protected XmlNamespaceManager NamespaceManager;
        protected XmlDocument xmlComprobante;
        protected ComprobanteFiscalService ComprobanteService;

        public ComprobanteConverter(ComprobanteFiscalService service, XmlNamespaceManager nsManager) 
        {
            this.ComprobanteService = service;
            this.NamespaceManager = nsManager;
        }

        /// <summary>
        /// Each call overwrites xmlComprobante, so one instance should run only one conversion at a
        /// time. Each loader gets the same comprobante object and fills it in place.
        /// </summary>
        public void Convert(XmlDocument xmlComprobante, ref ComprobanteFiscalInfo comprobante )
        {
            // The field must be set before the loaders run, because they receive only the target
            // object and read the XML from this field.
            this.xmlComprobante = xmlComprobante;
            CargarRaiz(comprobante);
            CargarEmisor(comprobante);
            CargarReceptor(comprobante);
            CargarRelaciones(comprobante);
            CargarConceptos(comprobante);
            CargarImpuestos(comprobante);
        }

        protected abstract void CargarRaiz(ComprobanteFiscalInfo comprobante);
        protected abstract void CargarEmisor(ComprobanteFiscalInfo comprobante);
        protected abstract void CargarReceptor(ComprobanteFiscalInfo comprobante);
        protected abstract void CargarConceptos(ComprobanteFiscalInfo comprobante);
        protected abstract void CargarImpuestos(ComprobanteFiscalInfo comprobante);
        protected abstract void CargarRelaciones(ComprobanteFiscalInfo comprobante);
    }
}

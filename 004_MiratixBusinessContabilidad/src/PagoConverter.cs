/*
 * Reads the payments complement of a fiscal voucher XML into the voucher object's Pago list.
 * PagoConverter holds the namespace manager shared with the caller. PagoConverter_1_0 registers
 * the pago10 prefix on that manager when constructed and then uses it to find the Pagos element.
 * Each child payment becomes a PagoInfo, and each DoctoRelacionado element under a payment becomes
 * a related-document entry.
 */
using System;
using System.Collections.Generic;

using System.Xml;

namespace Miratix.Business.Contabilidad
{
    public abstract class PagoConverter
    {
        /// <summary>
        /// This manager is supplied by the caller and used for every XPath query here. Subclasses
        /// add their prefixes to it, which changes it for the caller as well.
        /// </summary>
        protected XmlNamespaceManager NamespaceManager;

        public abstract void CargarComplementoPago(ComprobanteFiscalInfo comprobante, XmlDocument xmlComprobante);

        public PagoConverter(XmlNamespaceManager nsManager)
        {
            this.NamespaceManager = nsManager;
        }
    }

    public class PagoConverter_1_0 : PagoConverter
    {
        public PagoConverter_1_0(XmlNamespaceManager nsManager) : base(nsManager)
        {
            // Only pago10 is added here. The cfd prefix used when loading must already be in the
            // manager, or SelectSingleNode throws XPathException.
            this.NamespaceManager.AddNamespace("pago10", "http://www.sat.gob.mx/Pagos");
        }

        public override void CargarComplementoPago(ComprobanteFiscalInfo comprobante, XmlDocument xmlComprobante)
        {
            XmlElement node = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Complemento/pago10:Pagos", this.NamespaceManager);
            // Pago is always replaced with a new list, so a voucher without a Pagos element ends
            // up with an empty list, not null, and any earlier payments are discarded.
            comprobante.Pago = new List<ComprobanteFiscal.PagoInfo>(); 
            if (node != null)
            {        
                // The foreach casts each child to XmlElement, so a non-element child such as a
                // comment throws InvalidCastException. The same applies to the children of each
                // payment.
                foreach (XmlElement pago in node.ChildNodes)
                {
                    ComprobanteFiscal.PagoInfo pagen = new ComprobanteFiscal.PagoInfo(); 
                    // Version comes from the Pagos element, not from the payment, so every payment
                    // gets the same value. A missing Version attribute throws
                    // NullReferenceException.
                    pagen.Version = Decimal.Parse(node.Attributes["Version"].Value);
                    // DateTime.Parse uses the current culture. GetAttribute returns an empty
                    // string for a missing attribute, so a missing FechaPago throws
                    // FormatException, while a missing FormaDePagoP, MonedaP or NumOperacion just
                    // becomes empty.
                    pagen.FechaPago = DateTime.Parse(pago.GetAttribute("FechaPago"));
                    pagen.FormaPagoP = pago.GetAttribute("FormaDePagoP");
                    pagen.MonedaP = pago.GetAttribute("MonedaP");
                    // Optional attributes are tested through Attributes, so an absent one leaves
                    // its property at its default instead of setting an empty string.
                    if (pago.Attributes["TipoCambioP"] != null)
                        pagen.TipoCambioP = Decimal.Parse(pago.GetAttribute("TipoCambioP"));
                    pagen.NumOperacion = pago.GetAttribute("NumOperacion");
                    if (pago.Attributes["RfcEmisorCtaOrd"] != null)
                        pagen.RfcEmisorCtaOrd = pago.GetAttribute("RfcEmisorCtaOrd");
                    if (pago.Attributes["NomBancoOrdExt"] != null)
                        pagen.NomBancoOrdExt = pago.GetAttribute("NomBancoOrdExt");
                    if (pago.Attributes["CtaOrdenante"] != null)
                        pagen.CtaOrdenante = pago.GetAttribute("CtaOrdenante");
                    if (pago.Attributes["RfcEmisorCtaBen"] != null)
                        pagen.RfcEmisorCtaBen = pago.GetAttribute("RfcEmisorCtaBen");
                    if (pago.Attributes["CtaBeneficiario"] != null)
                        pagen.CtaBeneficiario = pago.GetAttribute("CtaBeneficiario");
                    if (pago.Attributes["TipoCadPago"] != null)
                        pagen.TipoCadPago = pago.GetAttribute("TipoCadPago");
                    if (pago.Attributes["CertPago"] != null)
                        pagen.CertPago = pago.GetAttribute("CertPago");
                    if (pago.Attributes["CadPago"] != null)
                        pagen.CadPago = pago.GetAttribute("CadPago");
                    if (pago.Attributes["SelloPago"] != null)
                        pagen.SelloPago = pago.GetAttribute("SelloPago");
 
                    foreach (XmlElement docRelacionado in pago.ChildNodes)
                    {
                        // Only children named DoctoRelacionado become related documents; other
                        // element names are skipped.
                        if (docRelacionado.LocalName == "DoctoRelacionado")
                        {
                            ComprobanteFiscal.DoctoRelacionadoInfo doctoInfo = new ComprobanteFiscal.DoctoRelacionadoInfo(); 
                            // IdDocumento, MonedaDR, MetodoDePagoDR and the amount
                            // attributes are treated as required, and a missing one throws
                            // NullReferenceException.
                            if (docRelacionado.Attributes["Serie"] != null)
                                doctoInfo.Serie = docRelacionado.Attributes["Serie"].Value; 
                            if (docRelacionado.Attributes["Folio"] != null)
                                doctoInfo.Folio = docRelacionado.Attributes["Folio"].Value; 
                            doctoInfo.IdDocumento = docRelacionado.Attributes["IdDocumento"].Value; 
                            doctoInfo.MonedaDR = docRelacionado.Attributes["MonedaDR"].Value; 
                            if (docRelacionado.Attributes["TipoCambioDR"] != null)
                                doctoInfo.TipoCambioDR = Decimal.Parse(docRelacionado.Attributes["TipoCambioDR"].Value);
                            doctoInfo.MetodoPagoDR = docRelacionado.Attributes["MetodoDePagoDR"].Value;
                            // NumParcialidad must be a plain integer such as "2"; a form like
                            // "2.0" throws FormatException.
                            doctoInfo.NumParcialidad = Int32.Parse(docRelacionado.Attributes["NumParcialidad"].Value); 
                            doctoInfo.ImpSaldoAnt = Decimal.Parse(docRelacionado.Attributes["ImpSaldoAnt"].Value); 
                            doctoInfo.ImpPagado = Decimal.Parse(docRelacionado.Attributes["ImpPagado"].Value); 
                            doctoInfo.ImpSaldoInsoluto = Decimal.Parse(docRelacionado.Attributes["ImpSaldoInsoluto"].Value);

                            pagen.DocumentosRelacionados.Add(doctoInfo);
                        }
                    }
                    // Each payment is added after its related documents are filled, so the list
                    // follows the XML order.
                    comprobante.Pago.Add(pagen);
                }
            }
        }
    }
}

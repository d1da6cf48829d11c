/*
 * Reads a CFDI 3.3 XML document into a ComprobanteFiscalInfo through the Cargar* overrides of
 * ComprobanteConverter, using the capitalised 3.3 attribute names. Root data, issuer, receiver,
 * document taxes and relations come from XPath queries on the inherited xmlComprobante, using the
 * cfd prefix registered in the constructor. Concepts and their per-concept taxes are read through
 * LINQ to XML instead. CargarRaiz sets the currency through the service, and CargarConceptos
 * depends on it both to build details and to round values when matching them. The concepts replace
 * whatever Details held, but they keep full-precision quantities and unit values from earlier
 * details that match.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;

using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Clase para convertir CFDI's con versión 3.3 a la estructura de la aplicación.
    /// </summary>
    class ComprobanteConverter_3_3 : ComprobanteConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComprobanteConverter_3_3" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="nsManager">The ns manager.</param>
        public ComprobanteConverter_3_3(ComprobanteFiscalService service, XmlNamespaceManager nsManager)
            : base(service, nsManager)
        {
            // Registers the cfd prefix that every XPath query in this class depends on.
            nsManager.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");
        }

        /// <summary>
        /// Carga los conceptos del comprobante.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarConceptos(ComprobanteFiscalInfo comprobante)
        {
            // The current details are copied before the list is cleared, so earlier values can
            // still be looked up while the list is rebuilt from the XML.
            List<ComprobanteFiscalDetail> DetailsBak = new List<ComprobanteFiscalDetail>();
            comprobante.Details.ForEach(concepto => DetailsBak.Add(concepto));
            comprobante.Details.Clear();

            // The DOM document is loaded into an XElement so concepts can be searched with
            // Descendants; ns holds the same URI as the cfd prefix.
            XElement xComprobante = XElement.Load(new XmlNodeReader(xmlComprobante));
            XNamespace ns = "http://www.sat.gob.mx/cfd/3";
            // Descendants matches Concepto elements at any depth under any Conceptos element.
            IEnumerable<XElement> xConceptos = xComprobante.Descendants(ns + "Conceptos").Descendants(ns + "Concepto");
            foreach (var xConcepto in xConceptos)
            {
                // Looks for an earlier detail with the same ClaveSAT and Descripcion whose unit
                // value and quantity, rounded to the currency's decimals, equal the XML values.
                // With 2 decimals, a stored 10.12345 rounds to 10.12 and matches "10.12". Find
                // returns the first match without removing it, so identical concepts all reuse the
                // same earlier detail. ClaveProdServ, Descripcion, ValorUnitario and Cantidad must
                // be present, or reading .Value throws.
                var detalle = DetailsBak.Find(x => x.ClaveSAT == xConcepto.Attribute("ClaveProdServ").Value
                    && x.Descripcion == xConcepto.Attribute("Descripcion").Value
                    && Math.Round(x.ValorUnitario, comprobante.Divisa.Decimales) == decimal.Parse(xConcepto.Attribute("ValorUnitario").Value)    // Se compara así para evitar errores de 
                    && Math.Round(x.Cantidad, comprobante.Divisa.Decimales) == decimal.Parse(xConcepto.Attribute("Cantidad").Value)); // redondeo debido a los decimales.

                ComprobanteFiscalDetail detail = new ComprobanteFiscalDetail(comprobante.Divisa);
                detail.ClaveSAT = xConcepto.Attribute("ClaveProdServ").Value;

                if (xConcepto.Attribute("NoIdentificacion") != null)
                    detail.Codigo = xConcepto.Attribute("NoIdentificacion").Value;

                // With a match, the unrounded earlier value is kept (10.12345 rather than 10.12);
                // otherwise the XML value is parsed.
                detail.Cantidad = detalle == null ? decimal.Parse(xConcepto.Attribute("Cantidad").Value) : detalle.Cantidad;

                // ClaveUnidad is required. NoIdentificacion, Unidad and Descuento are optional and
                // leave the detail's defaults when absent.
                detail.ClaveUnidadMedida = xConcepto.Attribute("ClaveUnidad").Value;

                if (xConcepto.Attribute("Unidad") != null)
                    detail.UnidadMedida = xConcepto.Attribute("Unidad").Value;

                detail.Descripcion = xConcepto.Attribute("Descripcion").Value;

                detail.ValorUnitario = detalle == null ? decimal.Parse(xConcepto.Attribute("ValorUnitario").Value) : detalle.ValorUnitario;

                if (xConcepto.Attribute("Descuento") != null)
                    detail.Descuento = decimal.Parse(xConcepto.Attribute("Descuento").Value);

                // The detail is added before its taxes are attached; the taxes go onto the same
                // object, so they still show up in Details.
                comprobante.Details.Add(detail);

                // Descendants searches the whole concept subtree, so Traslado and Retencion nodes
                // nested in the concept's Impuestos section are found. Document-level taxes lie
                // outside Concepto and are not picked up here.
                IEnumerable<XElement> xTraslados = xConcepto.Descendants(ns + "Traslado");
                foreach( var xTraslado in xTraslados)
                {
                    CargarTrasladoDetail(comprobante, detail, xTraslado);                    
                }

                IEnumerable<XElement> xRetenciones = xConcepto.Descendants(ns + "Retencion");
                foreach(var xRetencion in xRetenciones)
                {
                    CargarRetencionDetail(comprobante, detail, xRetencion);
                }
            }
        }

        /// <summary>
        /// Carga la información del emisor.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarEmisor(ComprobanteFiscalInfo comprobante)
        {
            XmlElement xEmisor = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Emisor", NamespaceManager);
            // In 3.3 RegimenFiscal is a single attribute, so it is assigned, replacing any earlier
            // value, instead of being appended as in the 3.2 converter.
            comprobante.Emisor.RFC = xEmisor.GetAttribute("Rfc");
            comprobante.Emisor.Nombre = xEmisor.GetAttribute("Nombre");
            comprobante.Emisor.RegimenFiscal = xEmisor.GetAttribute("RegimenFiscal");
        }

        /// <summary>
        /// Carga la información de los impuestos.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarImpuestos(ComprobanteFiscalInfo comprobante)
        {
            XmlElement xImpuestos = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Impuestos", NamespaceManager);
            // Without an Impuestos node nothing is loaded and no error is raised.
            if (xImpuestos != null)
            {
                // GetAttribute returns an empty string for a missing attribute, so the empty check
                // is what skips absent totals. These parses sit outside the try, so a bad total
                // surfaces as the raw parse exception rather than a BusinessException.
                if (xImpuestos.GetAttribute("TotalImpuestosTrasladados") != null && xImpuestos.GetAttribute("TotalImpuestosTrasladados") != "")
                    comprobante.ImpuestosTrasladadosOriginal = decimal.Parse(xImpuestos.GetAttribute("TotalImpuestosTrasladados"));
                if (xImpuestos.GetAttribute("TotalImpuestosRetenidos") != null && xImpuestos.GetAttribute("TotalImpuestosRetenidos") != "")
                    comprobante.ImpuestosRetenidosOriginal = decimal.Parse(xImpuestos.GetAttribute("TotalImpuestosRetenidos"));

                // Failures while reading retentions or transfers are rethrown as a
                // BusinessException with the original as inner exception.
                try
                {
                    XmlElement xRetenciones = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Impuestos/cfd:Retenciones", NamespaceManager);
                    if (xRetenciones != null)
                    {
                        // The foreach casts each child of Retenciones or Traslados to XmlElement.
                        foreach (XmlElement xRetencion in xRetenciones.ChildNodes)
                        {
                            ComprobanteFiscal.RetencionInfo retencion = new ComprobanteFiscal.RetencionInfo();
                            retencion.Impuesto = xRetencion.GetAttribute("Impuesto");
                            retencion.Importe = decimal.Parse(xRetencion.GetAttribute("Importe"));

                            comprobante.Impuestos.Retenciones.Add(retencion);
                        }
                    }

                    XmlElement xTraslados = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Impuestos/cfd:Traslados", NamespaceManager);
                    if (xTraslados != null)
                    {
                        foreach (XmlElement xTraslado in xTraslados.ChildNodes)
                        {
                            ComprobanteFiscal.TrasladoInfo traslado = new ComprobanteFiscal.TrasladoInfo();
                            traslado.Impuesto = xTraslado.GetAttribute("Impuesto");
                            traslado.TipoFactor = xTraslado.GetAttribute("TipoFactor");
                            // TasaOCuota is stored as written, so "0.160000" gives 0.16. The 3.2
                            // converter divides its tasa by 100 instead.
                            traslado.TasaOCuota = decimal.Parse(xTraslado.GetAttribute("TasaOCuota"));
                            traslado.Importe = decimal.Parse(xTraslado.GetAttribute("Importe"));

                            comprobante.Impuestos.Traslados.Add(traslado);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new BusinessException("Error al cargar la información de los impuestos.", ex);
                }
            }
        }

        /// <summary>
        /// Carga la información del concepto de un traslado.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        /// <param name="detail">Concepto.</param>
        /// <param name="xTraslado">Nodo XML del traslado.</param>
        private void CargarTrasladoDetail(ComprobanteFiscalInfo comprobante, ComprobanteFiscalDetail detail, XElement xTraslado)
        {
            // The concept-level transfer is built with the currency and its owning detail. Base,
            // Impuesto and TipoFactor are required, TasaOCuota is set only when present, and no
            // Importe is read.
            ComprobanteFiscal.TrasladoConceptoInfo traslado = new ComprobanteFiscal.TrasladoConceptoInfo(comprobante.Divisa, detail);
            traslado.Base = decimal.Parse(xTraslado.Attribute("Base").Value);
            traslado.Impuesto = xTraslado.Attribute("Impuesto").Value;
            traslado.TipoFactor = xTraslado.Attribute("TipoFactor").Value;

            if (xTraslado.Attribute("TasaOCuota") != null)
                traslado.TasaOCuota = decimal.Parse(xTraslado.Attribute("TasaOCuota").Value);

            detail.Impuestos.Traslados.Add(traslado);
        }

        /// <summary>
        /// Carga la información del concepto de una retención.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        /// <param name="detail">Concepto.</param>
        /// <param name="xRetencion">Nodo XML de la retención.</param>
        private void CargarRetencionDetail(ComprobanteFiscalInfo comprobante, ComprobanteFiscalDetail detail, XElement xRetencion)
        {
            // Follows the same rules as the transfer: Base, Impuesto and TipoFactor are required
            // and TasaOCuota is optional. The retention goes into the detail's own list, not the
            // document's.
            ComprobanteFiscal.RetencionConceptoInfo retencion = new ComprobanteFiscal.RetencionConceptoInfo(comprobante.Divisa, detail);
            retencion.Base = decimal.Parse(xRetencion.Attribute("Base").Value);
            retencion.Impuesto = xRetencion.Attribute("Impuesto").Value;
            retencion.TipoFactor = xRetencion.Attribute("TipoFactor").Value;
            
            if (xRetencion.Attribute("TasaOCuota") != null)
                retencion.TasaOCuota = decimal.Parse(xRetencion.Attribute("TasaOCuota").Value);

            detail.Impuestos.Retenciones.Add(retencion);
        }

        /// <summary>
        /// Carga la información raíz del comprobante.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarRaiz(ComprobanteFiscalInfo comprobante)
        {
            XmlElement xRaiz = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante", NamespaceManager);

            // Version is fixed by the converter rather than read from the document.
            comprobante.Version = 3.3M;
            comprobante.Serie = xRaiz.GetAttribute("Serie");

            if (xRaiz.GetAttribute("Folio") != "")
            {
                long folio = 0;
                // TryParse sets folio to 0 when the value is not a whole number, so a folio such
                // as "A12" is stored as 0 instead of throwing. An empty Folio leaves the property
                // untouched.
                long.TryParse(xRaiz.GetAttribute("Folio"), out folio);
                comprobante.Folio = folio;
            }

            comprobante.Fecha = DateTime.Parse(xRaiz.GetAttribute("Fecha"));

            comprobante.Sello = xRaiz.GetAttribute("Sello");
            comprobante.FormaPago = xRaiz.GetAttribute("FormaPago");
            comprobante.NumeroCertificado = xRaiz.GetAttribute("NoCertificado");
            comprobante.Certificado = xRaiz.GetAttribute("Certificado");
            comprobante.CondicionesPago = xRaiz.GetAttribute("CondicionesDePago");

            string divisa = xRaiz.GetAttribute("Moneda");
            // Sets the comprobante's currency from Moneda through the service. CargarConceptos
            // reads comprobante.Divisa, so this must run before it.
            this.ComprobanteService.SetDivisa(comprobante, divisa);

            // Only presence is checked here, so a TipoCambio attribute with an empty value reaches
            // decimal.Parse and throws FormatException.
            if (xRaiz.Attributes["TipoCambio"] != null)
                comprobante.TipoCambio = decimal.Parse(xRaiz.GetAttribute("TipoCambio"));

            comprobante.TipoComprobante = xRaiz.GetAttribute("TipoDeComprobante");
            comprobante.MetodoPago = xRaiz.GetAttribute("MetodoPago");
            comprobante.LugarExpedicion = xRaiz.GetAttribute("LugarExpedicion");
            comprobante.Confirmacion = xRaiz.GetAttribute("Confirmacion");

            // Fecha, Total and SubTotal are parsed without checks, so a missing one throws.
            comprobante.TotalOriginal = decimal.Parse(xRaiz.GetAttribute("Total"));
            comprobante.SubTotalOriginal = decimal.Parse(xRaiz.GetAttribute("SubTotal"));

            if (xRaiz.GetAttribute("Descuento") != null && xRaiz.GetAttribute("Descuento") != string.Empty)
                comprobante.DescuentosOriginal = decimal.Parse(xRaiz.GetAttribute("Descuento"));
        }

        /// <summary>
        /// Carga la información del receptor.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarReceptor(ComprobanteFiscalInfo comprobante)
        {
            // If Receptor is absent, xReceptor is null and the next line throws.
            XmlElement xReceptor = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Receptor", NamespaceManager);

            comprobante.Receptor.RFC = xReceptor.GetAttribute("Rfc");
            comprobante.Receptor.Nombre = xReceptor.GetAttribute("Nombre");
            comprobante.Receptor.ResidenciaFiscal = xReceptor.GetAttribute("ResidenciaFiscal");
            comprobante.Receptor.NumRegIdTrib = xReceptor.GetAttribute("NumRegIdTrib");
            comprobante.Receptor.UsoCFDI = xReceptor.GetAttribute("UsoCFDI");
        }

        /// <summary>
        /// Carga la información de las relaciones entre comprobantes.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarRelaciones(ComprobanteFiscalInfo comprobante)
        {
            // When CfdiRelacionados is absent, ComprobantesRelacionados is left as it was.
            XmlElement xCfdiRelacionados = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:CfdiRelacionados", NamespaceManager);
            if (xCfdiRelacionados != null)
            {
                string tipoRelacion = xCfdiRelacionados.GetAttribute("TipoRelacion");
                // A new relations object replaces any earlier one, so UUIDs from a previous load
                // are not kept.
                comprobante.ComprobantesRelacionados = new ComprobanteFiscal.ComprobantesRelacionadosInfo();
                comprobante.ComprobantesRelacionados.TipoRelacion = tipoRelacion;

                // The absolute path collects CfdiRelacionado nodes under every CfdiRelacionados
                // element in the document, while TipoRelacion comes from the first one only.
                XmlNodeList listaCfdis = xmlComprobante.SelectNodes("/cfd:Comprobante/cfd:CfdiRelacionados/cfd:CfdiRelacionado", NamespaceManager);
                foreach (XmlNode node in listaCfdis)
                {
                    // Each node must carry a UUID attribute; otherwise Attributes["UUID"] is null
                    // and reading Value throws.
                    string uuid = node.Attributes["UUID"].Value;
                    comprobante.ComprobantesRelacionados.Comprobantes.Add(uuid);
                }
            }
        }
    }
}

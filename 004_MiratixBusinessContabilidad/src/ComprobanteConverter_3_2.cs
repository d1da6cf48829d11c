/*
 * Reads a CFDI 3.2 XML document, held in the inherited xmlComprobante field, into a
 * ComprobanteFiscalInfo through the Cargar* overrides of ComprobanteConverter. Each step runs
 * absolute XPath queries with the cfd prefix, which the constructor registers on the namespace
 * manager, and reads the lower-case 3.2 attribute names. Root data, issuer, receiver, concepts and
 * document-level taxes are copied field by field. Relations are left untouched because that
 * override is empty. Required values that fail to parse throw, while a few optional root
 * attributes are skipped when empty.
 */
using System;
using System.Xml;

using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
	/// Clase para convertir CFDI's con versión 3.2 a la estructura de la aplicación.
    /// </summary>
    class ComprobanteConverter_3_2 : ComprobanteConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComprobanteConverter_3_2" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="nsManager">The ns manager.</param>
        public ComprobanteConverter_3_2(ComprobanteFiscalService service, XmlNamespaceManager nsManager)
            : base(service, nsManager)
        {
            // Every XPath query in this class uses the cfd prefix, so it has to be registered
            // before any Cargar* method runs. It maps to the same URI the 3.3 converter uses.
            nsManager.AddNamespace("cfd", "http://www.sat.gob.mx/cfd/3");
        }

        /// <summary>
        /// Carga los conceptos del comprobante.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarConceptos(ComprobanteFiscalInfo comprobante)
        {
            // Assumes the Conceptos node exists; if the query returns null, reading ChildNodes
            // throws.
            XmlElement xmlConceptos = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Conceptos", NamespaceManager);
            // The foreach casts each child to XmlElement, so the list must hold only elements.
            // Each one becomes one detail, appended after any already in Details.
            foreach (XmlElement xmlConcepto in xmlConceptos.ChildNodes)
            {
                // The detail is built with the comprobante's currency, so Divisa should be set
                // before concepts are loaded.
                ComprobanteFiscalDetail concepto = new ComprobanteFiscalDetail(comprobante.Divisa);
                // GetAttribute returns an empty string for a missing attribute, so a missing
                // cantidad or valorUnitario makes decimal.Parse throw. A missing unidad,
                // noIdentificacion or descripcion just yields an empty string.
                concepto.Cantidad = decimal.Parse(xmlConcepto.GetAttribute("cantidad"));
                concepto.UnidadMedida = xmlConcepto.GetAttribute("unidad");
                concepto.Codigo = xmlConcepto.GetAttribute("noIdentificacion");
                concepto.Descripcion = xmlConcepto.GetAttribute("descripcion");
                concepto.ValorUnitario = decimal.Parse(xmlConcepto.GetAttribute("valorUnitario"));
                comprobante.Details.Add(concepto);
            }
        }
        /// <summary>
        /// Carga la información del emisor.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarEmisor(ComprobanteFiscalInfo comprobante)
        {
            XmlElement xEmisor = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Emisor", NamespaceManager);
            comprobante.Emisor.RFC = xEmisor.GetAttribute("rfc");
            comprobante.Emisor.Nombre = xEmisor.GetAttribute("nombre");
            // The path is absolute, so it matches RegimenFiscal children of the document's Emisor
            // rather than searching relative to xEmisor.
            XmlNodeList xRegimenes = xEmisor.SelectNodes("/cfd:Comprobante/cfd:Emisor/cfd:RegimenFiscal", NamespaceManager);
            foreach (XmlElement xRegimen in xRegimenes)
            {
                // Values are appended with no separator to whatever RegimenFiscal already holds;
                // two regimes "A" and "B" on an empty field give "AB".
                comprobante.Emisor.RegimenFiscal += xRegimen.GetAttribute("Regimen");
            }
        }

        /// <summary>
        /// Carga la información de los impuestos.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarImpuestos(ComprobanteFiscalInfo comprobante)
        {
            XmlElement xImpuestos = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Impuestos", NamespaceManager);

            // Any failure while reading retentions or transfers, such as an unparsable importe, is
            // rethrown as a BusinessException with the original as inner exception.
            try
            {
                XmlElement xRetenciones = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Impuestos/cfd:Retenciones", NamespaceManager);
                // A missing Retenciones or Traslados section is skipped, leaving that list as it
                // was.
                if (xRetenciones != null)
                {
                    foreach (XmlElement xRetencion in xRetenciones.ChildNodes)
                    {
                        ComprobanteFiscal.RetencionInfo retencion = new ComprobanteFiscal.RetencionInfo();
                        retencion.Impuesto = xRetencion.GetAttribute("impuesto");
                        retencion.Importe = decimal.Parse(xRetencion.GetAttribute("importe"));

                        comprobante.Impuestos.Retenciones.Add(retencion);
                    }
                }

                XmlElement xTraslados = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Impuestos/cfd:Traslados", NamespaceManager);
                if (xTraslados != null)
                {
                    foreach (XmlElement xTraslado in xTraslados.ChildNodes)
                    {
                        ComprobanteFiscal.TrasladoInfo traslado = new ComprobanteFiscal.TrasladoInfo();
                        traslado.Impuesto = xTraslado.GetAttribute("impuesto");
                        // The 3.2 tasa is divided by 100 before it is stored, so "16" becomes
                        // 0.16. The 3.3 converter stores TasaOCuota unchanged.
                        traslado.TasaOCuota = decimal.Parse(xTraslado.GetAttribute("tasa")) / 100;
                        traslado.Importe = decimal.Parse(xTraslado.GetAttribute("importe"));

                        comprobante.Impuestos.Traslados.Add(traslado);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar la información de los impuestos.", ex);
            }
        }

        /// <summary>
        /// Carga la información raíz del comprobante.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarRaiz(ComprobanteFiscalInfo comprobante)
        {
            XmlElement xRaiz = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante", NamespaceManager);

            comprobante.Version = 3.2M;

            comprobante.Serie = xRaiz.GetAttribute("serie");

            // GetAttribute returns an empty string for both a missing and an empty attribute, so
            // this check covers both cases. A non-numeric folio still makes long.Parse throw.
            if (xRaiz.GetAttribute("folio") != string.Empty)
                comprobante.Folio = long.Parse(xRaiz.GetAttribute("folio"));

            // fecha, total and subTotal are parsed without a check, so a missing one throws
            // FormatException.
            comprobante.Fecha = DateTime.Parse(xRaiz.GetAttribute("fecha"));

            comprobante.Sello = xRaiz.GetAttribute("sello");

            comprobante.FormaPago = xRaiz.GetAttribute("formaDePago");

            comprobante.NumeroCertificado = xRaiz.GetAttribute("noCertificado");

            comprobante.Certificado = xRaiz.GetAttribute("certificado");

            comprobante.CondicionesPago = xRaiz.GetAttribute("condicionesDePago");

            // Attribute lookups are case-sensitive, so LugarExpedicion and TipoCambio are read
            // with capitals while the rest are lower case.
            comprobante.LugarExpedicion = xRaiz.GetAttribute("LugarExpedicion");

            if (xRaiz.GetAttribute("descuento") != string.Empty)
                comprobante.DescuentosOriginal = decimal.Parse(xRaiz.GetAttribute("descuento"));

            comprobante.MetodoPago = xRaiz.GetAttribute("metodoDePago");

            comprobante.TipoComprobante = xRaiz.GetAttribute("tipoDeComprobante");

            if (xRaiz.GetAttribute("TipoCambio") != string.Empty)
                comprobante.TipoCambio = decimal.Parse(xRaiz.GetAttribute("TipoCambio"));

            comprobante.TotalOriginal = decimal.Parse(xRaiz.GetAttribute("total"));

            comprobante.SubTotalOriginal = decimal.Parse(xRaiz.GetAttribute("subTotal"));
        }

        /// <summary>
        /// Carga la información del receptor.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarReceptor(ComprobanteFiscalInfo comprobante)
        {
            // Only rfc and nombre are read. If Receptor is absent, xReceptor is null and the next
            // line throws.
            XmlElement xReceptor = (XmlElement)xmlComprobante.SelectSingleNode("/cfd:Comprobante/cfd:Receptor", NamespaceManager);

            comprobante.Receptor.RFC = xReceptor.GetAttribute("rfc");
            comprobante.Receptor.Nombre = xReceptor.GetAttribute("nombre");
        }

        /// <summary>
        /// Carga la información de las relaciones entre comprobantes.
        /// </summary>
        /// <param name="comprobante">Comprobante.</param>
        protected override void CargarRelaciones(ComprobanteFiscalInfo comprobante)
        {
            
        }
    }
}

/*
 * Builds the requestForPayment addenda element of an invoice from data taken from a
 * ComprobanteFiscalInfo. LoadInfo must run first. It copies the receptor, dates, addresses, line
 * details and the IVA and IEPS transfer totals into the properties, and picks codes and -1 values
 * by the receptor's RFC and the voucher type. CreateAdenda then reads only those properties and
 * appends child elements to one requestForPayment in a fixed order, then attaches it to the given
 * addenda element. The RFC kept in RFCReceptor also steers CreateAdenda: it changes which elements
 * appear and whether line and total amounts include tax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Miratix.Business.Contabilidad.AMECE
{
    /// <summary>
    /// Several numeric properties use -1 to mean "omit this element": DiasCredito,
    /// CantidadPorcentaje and TotalCargo here, and CantidadConsumo on each product. Any other
    /// value, including 0, is written.
    /// </summary>
    public class AddendaAMECEInfo : Addenda
    {
        /// <summary>
        /// LoadInfo copies the receptor RFC here. CreateAdenda compares it with the one RFC that
        /// LoadInfo special-cases, to drop the alternate trade item id and to add tax into line net
        /// amounts and totalAmount.
        /// </summary>
        public string RFCReceptor { get; set; }
        public string Type { get; set; }
        public string ContentVersion { get; set; }
        public string DocumentStructureVersion { get; set; }
        public string DocumentStatus { get; set; }
        /// <summary>
        /// Written as entityType. LoadInfo maps voucher type I, E or P to a code chosen by receptor
        /// RFC, and leaves the value unchanged for any other voucher type.
        /// </summary>
        public string TipoDocumento { get; set; }
        /// <summary>
        /// Only its date part matters: LoadInfo stores Fecha.Date, and CreateAdenda writes it as
        /// yyyy-MM-dd in the DeliveryDate attribute.
        /// </summary>
        public DateTime FechaFactura { get; set; }
        /// <summary>
        /// Serie must be non-null when CreateAdenda runs, because CreateAdenda trims it before
        /// joining it with Folio.
        /// </summary>
        public string Serie { get; set; }
        public long Folio { get; set; }
        public ReferenciaPagoInfo Referencia { get; set; }
        /// <summary>
        /// Written as the text of the order referenceIdentification, where an empty string becomes
        /// 0.
        /// </summary>
        public string OrdenCompra { get; set; }
        public ReferenciaAditionalIdentificationInfo ReferenciaIdentificacion { get; set; }
        public ContactoInfo Contacto { get; set; }
        /// <summary>
        /// Holds the remission date, written as ReferenceDate inside orderIdentification.
        /// </summary>
        public DateTime FechaDocumento { get; set; }
        public string GLN_Seller { get; set; }
        public string GLN_Comprador { get; set; }
        public string NumProveedor { get; set; }
        /// <summary>
        /// Used as the gln of shipTo and, when Emisor is set, also as the gln of InvoiceCreator.
        /// </summary>
        public string GLN_Tienda { get; set; }
        public ContribuyenteInfo Cliente { get; set; }
        public ContribuyenteInfo Emisor { get; set; }
        /// <summary>
        /// A value of -1 omits paymentTerms; any other value is written as the number of days.
        /// </summary>
        public int DiasCredito { get; set; }
        /// <summary>
        /// LoadInfo sets 0 for most receptors, so an allowanceCharge with a zero percentage is
        /// written. For the special-cased RFC it sets -1, which omits the element.
        /// </summary>
        public decimal CantidadPorcentaje { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Descuento { get; set; }
        public decimal TotalDescuento { get; set; }
        /// <summary>
        /// Written unchanged as payableAmount, unlike totalAmount and baseAmount, which
        /// CreateAdenda rebuilds from SubTotal minus Descuento.
        /// </summary>
        public decimal Total { get; set; }
        /// <summary>
        /// A value of -1 omits TotalAllowanceCharge. LoadInfo only assigns it for the special-cased
        /// RFC, so for other receptors it keeps its prior value, which is 0 on a new instance, and
        /// the element is written.
        /// </summary>
        public decimal TotalCargo { get; set; }
        /// <summary>
        /// Created by the constructor, then cleared and refilled on each LoadInfo call, so repeated
        /// loads do not add up lines.
        /// </summary>
        public ProductoCollection Productos { get; set; }
        /// <summary>
        /// Null until LoadInfo creates it. CreateAdenda writes no tax elements while it is null or
        /// empty.
        /// </summary>
        public ImpuestoCollection Impuestos { get; set; }

        /// <summary>
        /// Sets the fixed header attribute values and the seller GLN, and creates an empty product
        /// list. Impuestos, Referencia, Contacto, Cliente and Emisor stay null until LoadInfo or a
        /// caller fills them.
        /// </summary>
        public AddendaAMECEInfo()
            : base()
        {
            this.ContentVersion = "1.3.1";
            this.DocumentStatus = "ORIGINAL";
            this.DocumentStructureVersion = "AMC7.1";
            this.Type = "SimpleInvoiceType";

            this.GLN_Seller = "7504003708008";

            this.Productos = new ProductoCollection();
        }

        /// <summary>
        /// Each element is appended as soon as it is built, so the order of the regions below is
        /// the order of children in requestForPayment. Moving a region moves its element in the
        /// output.
        /// </summary>
        public override void CreateAdenda(XmlDocument xmlDoc, XmlElement xmlAdenda, string ns)
        {
            XmlElement xmlRequestForPayment = xmlDoc.CreateElement("requestForPayment");
            xmlRequestForPayment.SetAttribute("type", this.Type);
            xmlRequestForPayment.SetAttribute("contentVersion", this.ContentVersion);
            xmlRequestForPayment.SetAttribute("documentStructureVersion", this.DocumentStructureVersion);
            xmlRequestForPayment.SetAttribute("documentStatus", this.DocumentStatus);
            xmlRequestForPayment.SetAttribute("DeliveryDate", this.FechaFactura.ToString("yyyy-MM-dd"));

            XmlElement xmlRequestForPaymentIdentification = xmlDoc.CreateElement("requestForPaymentIdentification");

            XmlElement xmlTipoDocumento = xmlDoc.CreateElement("entityType");
            XmlElement xmlDescentalizador = xmlDoc.CreateElement("uniqueCreatorIdentification");

            xmlTipoDocumento.InnerText = this.TipoDocumento;
            // The two parts are joined with no separator: Serie "A " and Folio 123 give A123.
            xmlDescentalizador.InnerText = this.Serie.Trim() + this.Folio.ToString();

            xmlRequestForPaymentIdentification.AppendChild(xmlTipoDocumento);
            xmlRequestForPaymentIdentification.AppendChild(xmlDescentalizador);

            xmlRequestForPayment.AppendChild(xmlRequestForPaymentIdentification);

            #region Referencia
            // With Referencia null, specialInstruction is still written, with an empty text child
            // and no code attribute.
            XmlElement xmlReferencia = xmlDoc.CreateElement("specialInstruction");
            XmlElement xmlTextReferencia = xmlDoc.CreateElement("text");

            if (this.Referencia != null)
            {
                xmlReferencia.SetAttribute("code", this.Referencia.Codigo);
                xmlTextReferencia.InnerText = this.Referencia.Referencia;
            }

            xmlReferencia.AppendChild(xmlTextReferencia);
            xmlRequestForPayment.AppendChild(xmlReferencia);
            #endregion

            #region Pedido
            XmlElement xmlPedido = xmlDoc.CreateElement("orderIdentification");

            XmlElement xmlReferenceIdentification = xmlDoc.CreateElement("referenceIdentification");
            xmlReferenceIdentification.SetAttribute("type", "ON");

            XmlElement xmlReferenceDate = xmlDoc.CreateElement("ReferenceDate");

            // Only the empty string maps to 0; any other value, including whitespace, is written
            // as it is.
            xmlReferenceIdentification.InnerText = this.OrdenCompra == String.Empty ? "0" : this.OrdenCompra;
            xmlReferenceDate.InnerText = this.FechaDocumento.ToString("yyyy-MM-dd");

            xmlPedido.AppendChild(xmlReferenceIdentification);
            xmlPedido.AppendChild(xmlReferenceDate);

            xmlRequestForPayment.AppendChild(xmlPedido);
            #endregion

            #region Informacion Adicional
            // LoadInfo always creates ReferenciaIdentificacion, so after loading this block is
            // written for every receptor. Its text stays empty when Referencia is null, as
            // LoadInfo sets it for the special-cased RFC.
            if (this.ReferenciaIdentificacion != null)
            {
                XmlElement xmlAdittionalInformation = xmlDoc.CreateElement("AdditionalInformation");
                XmlElement xmlReferenciaAdicional = xmlDoc.CreateElement("referenceIdentification");
                xmlReferenciaAdicional.SetAttribute("type", this.ReferenciaIdentificacion.Type);

                if (this.ReferenciaIdentificacion.Referencia != null)
                {
                    xmlReferenciaAdicional.InnerText = this.ReferenciaIdentificacion.Referencia;
                }

                xmlAdittionalInformation.AppendChild(xmlReferenciaAdicional);

                xmlRequestForPayment.AppendChild(xmlAdittionalInformation);
            }
            #endregion

            #region Datos comprador
            // LoadInfo sets Contacto only for the special-cased RFC. For other receptors it stays
            // null on a new instance, and buyer then carries only the gln.
            if (this.Contacto != null)
            {
                XmlElement xmlBuyer = xmlDoc.CreateElement("buyer");

                XmlElement xmlGln = xmlDoc.CreateElement("gln");
                XmlElement xmlcontactInformation = xmlDoc.CreateElement("contactInformation");
                XmlElement xmlPersonOrDepartmentName = xmlDoc.CreateElement("PersonOrDepartmentName");
                XmlElement xmlText = xmlDoc.CreateElement("Text");

                xmlGln.InnerText = this.GLN_Comprador;
                xmlBuyer.AppendChild(xmlGln);

                xmlText.InnerText = this.Contacto.Contacto;

                xmlPersonOrDepartmentName.AppendChild(xmlText);
                xmlcontactInformation.AppendChild(xmlPersonOrDepartmentName);
                xmlBuyer.AppendChild(xmlcontactInformation);

                xmlRequestForPayment.AppendChild(xmlBuyer);
            }
            else
            {
                XmlElement xmlBuyer = xmlDoc.CreateElement("buyer");

                XmlElement xmlGln = xmlDoc.CreateElement("gln");

                xmlGln.InnerText = this.GLN_Comprador;

                xmlBuyer.AppendChild(xmlGln);

                xmlRequestForPayment.AppendChild(xmlBuyer);
            }
            #endregion

            #region proveedor
            // seller always carries GLN_Seller, which is the constructor default unless changed,
            // plus NumProveedor as an alternatePartyIdentification with a fixed type.
            XmlElement xmlSeller = xmlDoc.CreateElement("seller");

            XmlElement xmlGlnSeller = xmlDoc.CreateElement("gln");
            XmlElement xmlAlternatePartyIdentification = xmlDoc.CreateElement("alternatePartyIdentification");

            xmlGlnSeller.InnerText = this.GLN_Seller;

            xmlAlternatePartyIdentification.SetAttribute("type", "SELLER_ASSIGNED_IDENTIFIER_FOR_A_PARTY");
            xmlAlternatePartyIdentification.InnerText = this.NumProveedor;

            xmlSeller.AppendChild(xmlGlnSeller);
            xmlSeller.AppendChild(xmlAlternatePartyIdentification);

            xmlRequestForPayment.AppendChild(xmlSeller);
            #endregion

            #region Tienda
            XmlElement xmlShipTo = xmlDoc.CreateElement("shipTo");
            XmlElement xmlGlnTienda = xmlDoc.CreateElement("gln");
            XmlElement xmlNameAndAddress = xmlDoc.CreateElement("nameAndAddress");
            XmlElement xmlName = xmlDoc.CreateElement("name");
            XmlElement xmlstreetAddressOne = xmlDoc.CreateElement("streetAddressOne");
            XmlElement xmlcity = xmlDoc.CreateElement("city");
            XmlElement xmlPostalCode = xmlDoc.CreateElement("postalCode");

            xmlGlnTienda.InnerText = this.GLN_Tienda;

            // Without Cliente, shipTo holds only the gln and the nameAndAddress built here is
            // never attached. The check repeats below because that append must come after the gln.
            if (this.Cliente != null)
            {
                xmlName.InnerText = this.Cliente.RazonSocial;
                // Name, street and city are each cut to their first 35 characters; the postal code
                // is not shortened.
                if (xmlName.InnerText.Length > 35)
                    xmlName.InnerText = xmlName.InnerText.Substring(0, 35);

                // NumExt and NumInt are trimmed, so both must be non-null. Calle "Reforma", NumExt
                // "12 " and an empty NumInt give "Reforma 12 " with a trailing space, which is
                // kept and counts toward the 35 characters.
                xmlstreetAddressOne.InnerText = this.Cliente.Calle + " " + this.Cliente.NumExt.Trim() + " " + this.Cliente.NumInt.Trim();
                if (xmlstreetAddressOne.InnerText.Length > 35)
                    xmlstreetAddressOne.InnerText = xmlstreetAddressOne.InnerText.Substring(0, 35);

                xmlcity.InnerText = this.Cliente.Localidad;
                if (xmlcity.InnerText.Length > 35)
                    xmlcity.InnerText = xmlcity.InnerText.Substring(0, 35);

                xmlPostalCode.InnerText = this.Cliente.CodigoPostal;

                xmlNameAndAddress.AppendChild(xmlName);
                xmlNameAndAddress.AppendChild(xmlstreetAddressOne);
                xmlNameAndAddress.AppendChild(xmlcity);
                xmlNameAndAddress.AppendChild(xmlPostalCode);
            }

            xmlShipTo.AppendChild(xmlGlnTienda);

            if (this.Cliente != null)
                xmlShipTo.AppendChild(xmlNameAndAddress);

            xmlRequestForPayment.AppendChild(xmlShipTo);
            #endregion

            #region Creador Factura
            // Written only when Emisor is set, which LoadInfo does only for the special-cased RFC.
            // Unlike shipTo, its name and street are not truncated.
            if (this.Emisor != null)
            {
                XmlElement xmlInvoiceCreator = xmlDoc.CreateElement("InvoiceCreator");
                XmlElement xmlGln = xmlDoc.CreateElement("gln");
                XmlElement xmlAlternatePartyIdentificationCreador = xmlDoc.CreateElement("alternatePartyIdentification");
                XmlElement xmlNameAndAddressCreador = xmlDoc.CreateElement("nameAndAddress");
                XmlElement xmlNameCreador = xmlDoc.CreateElement("name");
                XmlElement xmlstreetAddressOneCreador = xmlDoc.CreateElement("streetAddressOne");
                XmlElement xmlPostalCodeCreador = xmlDoc.CreateElement("postalCode");

                // Takes GLN_Tienda, the same value as shipTo's gln, while
                // alternatePartyIdentification carries NumProveedor with type VA.
                xmlGln.InnerText = this.GLN_Tienda;

                xmlAlternatePartyIdentificationCreador.SetAttribute("type", "VA");
                xmlAlternatePartyIdentificationCreador.InnerText = this.NumProveedor;

                xmlNameCreador.InnerText = this.Emisor.RazonSocial;
                // Calle "Juarez", NumExt "10" and Colonia "Centro" give "Juarez #10, Centro".
                // NumInt and Localidad are not used here.
                xmlstreetAddressOneCreador.InnerText = this.Emisor.Calle + " #" + this.Emisor.NumExt + ", " + this.Emisor.Colonia;
                xmlPostalCodeCreador.InnerText = this.Emisor.CodigoPostal;

                xmlNameAndAddressCreador.AppendChild(xmlNameCreador);
                xmlNameAndAddressCreador.AppendChild(xmlstreetAddressOneCreador);
                xmlNameAndAddressCreador.AppendChild(xmlPostalCodeCreador);

                xmlInvoiceCreator.AppendChild(xmlGln);
                xmlInvoiceCreator.AppendChild(xmlAlternatePartyIdentificationCreador);
                xmlInvoiceCreator.AppendChild(xmlNameAndAddressCreador);
                xmlRequestForPayment.AppendChild(xmlInvoiceCreator);
            }
            #endregion

            #region Moneda
            // Currency is fixed to MXN with rate 1, whatever currency data the voucher holds.
            XmlElement xmlCurrency = xmlDoc.CreateElement("currency");
            XmlElement xmlCurrencyFunction = xmlDoc.CreateElement("currencyFunction");
            XmlElement xmlRateOfChange = xmlDoc.CreateElement("rateOfChange");

            xmlCurrencyFunction.InnerText = "BILLING_CURRENCY";
            xmlRateOfChange.InnerText = "1";
            xmlCurrency.SetAttribute("currencyISOCode", "MXN");

            xmlCurrency.AppendChild(xmlCurrencyFunction);
            xmlCurrency.AppendChild(xmlRateOfChange);

            xmlRequestForPayment.AppendChild(xmlCurrency);
            #endregion

            // A value of -1 omits payment terms, but 0 is still written as a zero-day term.
            if (this.DiasCredito != -1)
            {
                #region Terminos Pago (Dias de credito)
                XmlElement xmlPaymentTerms = xmlDoc.CreateElement("paymentTerms");
                xmlPaymentTerms.SetAttribute("PaymentTermsRelationTime", "REFERENCE_AFTER");

                XmlElement xmlNetPayment = xmlDoc.CreateElement("netPayment");
                xmlNetPayment.SetAttribute("netPaymentTermsType", "BASIC_NET");

                XmlElement xmlPaymentTimePeriod = xmlDoc.CreateElement("paymentTimePeriod");

                XmlElement xmlTimePeriodDue = xmlDoc.CreateElement("timePeriodDue");
                xmlTimePeriodDue.SetAttribute("timePeriod", "DAYS");

                XmlElement xmlValue = xmlDoc.CreateElement("value");
                xmlValue.InnerText = this.DiasCredito.ToString();

                xmlTimePeriodDue.AppendChild(xmlValue);

                xmlPaymentTimePeriod.AppendChild(xmlTimePeriodDue);

                xmlNetPayment.AppendChild(xmlPaymentTimePeriod);

                xmlPaymentTerms.AppendChild(xmlNetPayment);

                xmlRequestForPayment.AppendChild(xmlPaymentTerms);
                #endregion
            }

            // percentage uses the n2 format, which follows the current culture and may insert
            // group separators, unlike the ##0.00 used elsewhere; 5 gives 5.00.
            if (this.CantidadPorcentaje != -1)
            {
                #region Ofertas (Promocion)
                XmlElement xmlAllowanceCharge = xmlDoc.CreateElement("allowanceCharge");
                xmlAllowanceCharge.SetAttribute("settlementType", "OFF_INVOICE");
                xmlAllowanceCharge.SetAttribute("allowanceChargeType", "ALLOWANCE_GLOBAL");

                XmlElement xmlSpecialServicesType = xmlDoc.CreateElement("specialServicesType");
                xmlSpecialServicesType.InnerText = "CAC";

                XmlElement xmlMonetary = xmlDoc.CreateElement("monetaryAmountOrPercentage");

                XmlElement xmlRate = xmlDoc.CreateElement("rate");
                xmlRate.SetAttribute("base", "INVOICE_VALUE");

                XmlElement xmlPercentage = xmlDoc.CreateElement("percentage");
                xmlPercentage.InnerText = this.CantidadPorcentaje.ToString("n2");

                xmlRate.AppendChild(xmlPercentage);

                xmlMonetary.AppendChild(xmlRate);

                xmlAllowanceCharge.AppendChild(xmlSpecialServicesType);
                xmlAllowanceCharge.AppendChild(xmlMonetary);

                xmlRequestForPayment.AppendChild(xmlAllowanceCharge);
                #endregion
            }

            // number counts lines from 1 in list order, so the third product gets number 3.
            if (this.Productos != null && this.Productos.Productos.Count > 0)
            {
                int i = 1;
                foreach (ProductoInfo p in this.Productos.Productos)
                {
                    XmlElement xmlLineItem = xmlDoc.CreateElement("lineItem");
                    xmlLineItem.SetAttribute("type", "SimpleInvoiceLineItemType");
                    xmlLineItem.SetAttribute("number", i.ToString());
                    {
                        XmlElement xmlTradeItem = xmlDoc.CreateElement("tradeItemIdentification");
                        {
                            // gtin is written for every line even when EAN is null, while the
                            // alternate identification below needs a non-null EAN and a receptor
                            // other than the special-cased RFC.
                            XmlElement xmlGtin = xmlDoc.CreateElement("gtin");
                            xmlGtin.InnerText = p.EAN;
                            xmlTradeItem.AppendChild(xmlGtin);
                        }
                        xmlLineItem.AppendChild(xmlTradeItem);
                        if (p.EAN != null && RFCReceptor != "TEX9302097F3")
                        {
                            XmlElement xmlAlternateTradeItem = xmlDoc.CreateElement("alternateTradeItemIdentification");
                            xmlAlternateTradeItem.SetAttribute("type", "GLOBAL_TRADE_ITEM_IDENTIFICATION");
                            xmlAlternateTradeItem.InnerText = p.EAN;

                            xmlLineItem.AppendChild(xmlAlternateTradeItem);
                        }

                        XmlElement xmlTradeItemDescriptionInformation = xmlDoc.CreateElement("tradeItemDescriptionInformation");
                        xmlTradeItemDescriptionInformation.SetAttribute("language", "ES");
                        {
                            XmlElement xmllongText = xmlDoc.CreateElement("longText");
                            xmllongText.InnerText = p.Descripcion;
                            xmlTradeItemDescriptionInformation.AppendChild(xmllongText);
                        }
                        xmlLineItem.AppendChild(xmlTradeItemDescriptionInformation);

                        XmlElement xmlInvoicedQuantity = xmlDoc.CreateElement("invoicedQuantity");
                        // unitOfMeasure is fixed to CA for every line. ##0.00 keeps two decimals
                        // and at least one integer digit, so 2 gives 2.00 and 0.5 gives 0.50.
                        xmlInvoicedQuantity.InnerText = p.Cantidad.ToString("##0.00");
                        xmlInvoicedQuantity.SetAttribute("unitOfMeasure", "CA");
                        xmlLineItem.AppendChild(xmlInvoicedQuantity);

                        // The value is -1 on lines where LoadInfo set no consumer-unit count,
                        // which is every line for the special-cased RFC. n0 rounds to a whole
                        // number and may add group separators.
                        if (p.CantidadConsumo != -1)
                        {
                            XmlElement xmlAditionalQuantity = xmlDoc.CreateElement("aditionalQuantity");
                            xmlAditionalQuantity.SetAttribute("QuantityType", "NUM_CONSUMER_UNITS");
                            xmlAditionalQuantity.InnerText = p.CantidadConsumo.ToString("n0");

                            xmlLineItem.AppendChild(xmlAditionalQuantity);
                        }

                        XmlElement xmlGrossPrice = xmlDoc.CreateElement("grossPrice");
                        XmlElement xmlAmount = xmlDoc.CreateElement("Amount");
                        // Unit price minus the line discount spread over the quantity.
                        // ValorUnitario 10, Descuento 5 and Cantidad 2 give 10 - 2.5 = 7.50;
                        // grossPrice and netPrice get the same figure.
                        xmlAmount.InnerText = (p.ValorUnitario - (p.Descuento / p.Cantidad)).ToString("##0.00");
                        xmlGrossPrice.AppendChild(xmlAmount);
                        xmlLineItem.AppendChild(xmlGrossPrice);

                        XmlElement xmlNetPrice = xmlDoc.CreateElement("netPrice");
                        XmlElement xmlAmountNet = xmlDoc.CreateElement("Amount");
                        xmlAmountNet.InnerText = (p.ValorUnitario - (p.Descuento / p.Cantidad)).ToString("##0.00");
                        xmlNetPrice.AppendChild(xmlAmountNet);
                        xmlLineItem.AppendChild(xmlNetPrice);

                        // LoadInfo gives each line a DQ reference carrying the purchase order for
                        // the special-cased RFC, and ON with 0 for most others. It gives none for
                        // one other listed RFC, and for that RFC this element is omitted.
                        if (p.Referenciadentification != null)
                        {
                            XmlElement xmlAdditionalInformation = xmlDoc.CreateElement("AdditionalInformation");
                            XmlElement xmlAReferency = xmlDoc.CreateElement("referenceIdentification");
                            xmlAReferency.SetAttribute("type", p.Referenciadentification.Type);
                            xmlAReferency.InnerText = p.Referenciadentification.Referencia;
                            xmlAdditionalInformation.AppendChild(xmlAReferency);

                            xmlLineItem.AppendChild(xmlAdditionalInformation);
                        }

                        #region Taxes
                        //Traslados
                        XmlElement xmlTradeItemTaxInformation = xmlDoc.CreateElement("tradeItemTaxInformation");

                        // Line tax is always labelled VAT, with the rate and amount that LoadInfo
                        // took from the line's transfers with code 002.
                        XmlElement xmlTaxTypeDescription = xmlDoc.CreateElement("taxTypeDescription");
                        xmlTaxTypeDescription.InnerText = "VAT";
                        xmlTradeItemTaxInformation.AppendChild(xmlTaxTypeDescription);

                        XmlElement xmlTradeItemTaxAmount = xmlDoc.CreateElement("tradeItemTaxAmount");

                        XmlElement xmlTaxPercentage = xmlDoc.CreateElement("taxPercentage");
                        xmlTaxPercentage.InnerText = p.PorcentajeIVA.ToString("##0.00");

                        XmlElement xmlTaxAmount = xmlDoc.CreateElement("taxAmount");
                        // The amount is rounded to two decimals before formatting. Decimal.Round
                        // uses banker's rounding, so 2.345 becomes 2.34 and 2.355 becomes 2.36.
                        xmlTaxAmount.InnerText = Decimal.Round(p.MontoImpuesto, 2).ToString("##0.00");

                        // taxCategory is optional and, when present, must follow
                        // tradeItemTaxAmount, so it is built here but appended later.
                        XmlElement xmlTaxCategory = null;
                        if (p.TasaCategoria != null)
                        {
                            xmlTaxCategory = xmlDoc.CreateElement("taxCategory");
                            xmlTaxCategory.InnerText = p.TasaCategoria;
                        }

                        xmlTradeItemTaxAmount.AppendChild(xmlTaxPercentage);
                        xmlTradeItemTaxAmount.AppendChild(xmlTaxAmount);

                        xmlTradeItemTaxInformation.AppendChild(xmlTradeItemTaxAmount);

                        if (xmlTaxCategory != null)
                        {
                            xmlTradeItemTaxInformation.AppendChild(xmlTaxCategory);
                        }

                        xmlLineItem.AppendChild(xmlTradeItemTaxInformation);
                        #endregion

                        #region Importe Neto
                        XmlElement xmlTotalLineAmount = xmlDoc.CreateElement("totalLineAmount");
                        XmlElement xmlGrossAmount = xmlDoc.CreateElement("grossAmount");
                        XmlElement xmlAmountTotalLine = xmlDoc.CreateElement("Amount");

                        // Line amount before tax: ValorUnitario 10 times Cantidad 2 minus
                        // Descuento 5 gives 15.00.
                        xmlAmountTotalLine.InnerText = ((p.ValorUnitario * p.Cantidad) - p.Descuento).ToString("##0.00");

                        xmlGrossAmount.AppendChild(xmlAmountTotalLine);
                        xmlTotalLineAmount.AppendChild(xmlGrossAmount);

                        XmlElement xmlNetAmount = xmlDoc.CreateElement("netAmount");
                        XmlElement xmlAmountNetAmount = xmlDoc.CreateElement("Amount");

                        // For the special-cased RFC, netAmount adds the line tax. With
                        // MontoImpuesto 2.40, the line above gives 17.40, while grossAmount stays
                        // 15.00.
                        if (RFCReceptor != "TEX9302097F3")
                        {
                            xmlAmountNetAmount.InnerText = ((p.ValorUnitario * p.Cantidad) - p.Descuento).ToString("##0.00");
                        }
                        else
                        {
                            xmlAmountNetAmount.InnerText = ((p.ValorUnitario * p.Cantidad) - p.Descuento + p.MontoImpuesto).ToString("##0.00");
                        }

                        xmlNetAmount.AppendChild(xmlAmountNetAmount);
                        xmlTotalLineAmount.AppendChild(xmlNetAmount);


                        xmlLineItem.AppendChild(xmlTotalLineAmount);
                        #endregion

                        xmlRequestForPayment.AppendChild(xmlLineItem);
                        i++;
                    }
                }
            }

            #region TotalAmount
            XmlElement xmlTotalAmount = xmlDoc.CreateElement("totalAmount");
            XmlElement xmlAmountTotal = xmlDoc.CreateElement("Amount");

            // Follows the line rule: SubTotal minus Descuento, plus the sum of all line taxes for
            // the special-cased RFC. SubTotal 100, Descuento 5 and line taxes of 15.20 give 110.20
            // for that RFC and 95.00 for any other.
            if (RFCReceptor != "TEX9302097F3")
            {
                xmlAmountTotal.InnerText = (this.SubTotal - this.Descuento).ToString("##0.00");
            }
            else
            {
                xmlAmountTotal.InnerText = ((this.SubTotal - this.Descuento) + Productos.Productos.Sum(r => r.MontoImpuesto)).ToString("##0.00");
            }

            xmlTotalAmount.AppendChild(xmlAmountTotal);
            xmlRequestForPayment.AppendChild(xmlTotalAmount);
            #endregion

            // Uses n2 like the allowance percentage, so the text depends on the current culture.
            if (this.TotalCargo != -1)
            {
                #region Cargos Deducciones e Impuestos
                XmlElement xmlTotalAllowanceCharge = xmlDoc.CreateElement("TotalAllowanceCharge");
                xmlTotalAllowanceCharge.SetAttribute("allowanceOrChargeType", "ALLOWANCE");

                XmlElement xmlAmountTotalAllowanceCharge = xmlDoc.CreateElement("Amount");
                xmlAmountTotalAllowanceCharge.InnerText = this.TotalCargo.ToString("n2");

                xmlTotalAllowanceCharge.AppendChild(xmlAmountTotalAllowanceCharge);

                xmlRequestForPayment.AppendChild(xmlTotalAllowanceCharge);
                #endregion
            }

            #region BaseAmount
            XmlElement xmlBaseAmount = xmlDoc.CreateElement("baseAmount");
            XmlElement xmlAmountBase = xmlDoc.CreateElement("Amount");
            // baseAmount is SubTotal minus Descuento for every receptor, without the tax that
            // totalAmount may include.
            xmlAmountBase.InnerText = (this.SubTotal - this.Descuento).ToString("##0.00");
            xmlBaseAmount.AppendChild(xmlAmountBase);
            xmlRequestForPayment.AppendChild(xmlBaseAmount);
            #endregion

            // Writes one tax element per collected entry, in the order LoadInfo added them: IVA
            // first, then IEPS.
            if (this.Impuestos != null && this.Impuestos.Impuestos.Count() > 0)
            {
                foreach (ImpuestoInfo im in this.Impuestos.Impuestos)
                {
                    XmlElement xmlTax = xmlDoc.CreateElement("tax");
                    // Any Tipo other than "IVA" or "IEPS" gets no type attribute. LoadInfo adds
                    // IEPS with Tipo "IEPS", which is written with type "GST".
                    if (im.Tipo == "IVA") { xmlTax.SetAttribute("type", "VAT"); }
                    else if (im.Tipo == "IEPS") { xmlTax.SetAttribute("type", "GST"); }

                    XmlElement xmlTaxPercentage = xmlDoc.CreateElement("taxPercentage");
                    xmlTaxPercentage.InnerText = im.Porcentaje.ToString("##0.00");

                    XmlElement xmlTaxAmount = xmlDoc.CreateElement("taxAmount");
                    xmlTaxAmount.InnerText = im.Importe.ToString("##0.00");

                    xmlTax.AppendChild(xmlTaxPercentage);
                    xmlTax.AppendChild(xmlTaxAmount);

                    // LoadInfo sets Cateogria only on the IVA entry for the special-cased RFC, so
                    // every other tax element omits taxCategory.
                    if (im.Cateogria != null)
                    {
                        XmlElement xmlTaxCategory = xmlDoc.CreateElement("taxCategory");
                        xmlTaxCategory.InnerText = im.Cateogria;
                        xmlTax.AppendChild(xmlTaxCategory);
                    }

                    xmlRequestForPayment.AppendChild(xmlTax);
                }
            }

            // payableAmount is Total copied as it is, not recomputed from the amounts written
            // above.
            XmlElement xmlPayableAmount = xmlDoc.CreateElement("payableAmount");
            XmlElement xmlPayableAmountAmount = xmlDoc.CreateElement("Amount");
            xmlPayableAmountAmount.InnerText = this.Total.ToString("##0.00");
            xmlPayableAmount.AppendChild(xmlPayableAmountAmount);
            xmlRequestForPayment.AppendChild(xmlPayableAmount);
            // Only this final append attaches the finished tree to the addenda element; before it,
            // the elements belong to xmlDoc but sit under no node of the addenda.
            xmlAdenda.AppendChild(xmlRequestForPayment);
        }

        /// <summary>
        /// Fills every property that CreateAdenda reads from the voucher, with most branches keyed
        /// on the receptor RFC. Receptor, the address used, Details and the Impuestos transfers are
        /// dereferenced without checks. Calling it again replaces the product list and tax
        /// collection instead of adding to them.
        /// </summary>
        public override void LoadInfo(ComprobanteFiscalInfo comprobante)
        {
            /*************** RECEPTOR CON CODIGOS PROPIOS ********************/
            if (comprobante.Receptor.RFC == "TEX9302097F3")
            {
                // Voucher types I, E and P map to FA, NE and CO for the special-cased RFC, and to
                // INVOICE, CREDIT_NOTE and DEBIT_NOTE for others. Any other type leaves
                // TipoDocumento as it was.
                if (comprobante.TipoComprobante == "I")
                    this.TipoDocumento = "FA";
                else if (comprobante.TipoComprobante == "E")
                    this.TipoDocumento = "NE";
                else if (comprobante.TipoComprobante == "P")
                    this.TipoDocumento = "CO";
            }
            else
            {
                /*************** OTROS RECEPTORES *********************/
                if (comprobante.TipoComprobante == "I")
                    this.TipoDocumento = "INVOICE";
                else if (comprobante.TipoComprobante == "E")
                    this.TipoDocumento = "CREDIT_NOTE";
                else if (comprobante.TipoComprobante == "P")
                    this.TipoDocumento = "DEBIT_NOTE";
            }

            this.RFCReceptor = comprobante.Receptor.RFC;
            this.FechaDocumento = comprobante.FechaRemision;
            this.FechaFactura = comprobante.Fecha.Date;
            this.Serie = comprobante.Serie;
            this.Folio = comprobante.Folio;

            // A new Referencia is made on each call, so after loading specialInstruction always
            // has a code. It is AAB with FACTURA for the special-cased RFC, PUR with the voucher's
            // own reference for type P, or ZZZ with the text that Number.ToText returns for the
            // total.
            this.Referencia = new ReferenciaPagoInfo();
            if (comprobante.Receptor.RFC == "TEX9302097F3")
            {
                this.Referencia.Codigo = "AAB";
                this.Referencia.Referencia = "FACTURA";
            }
            else if (comprobante.TipoComprobante == "P")
            {
                this.Referencia.Codigo = "PUR";
                this.Referencia.Referencia = comprobante.Referencia;
            }
            else
            {
                this.Referencia.Codigo = "ZZZ";
                this.Referencia.Referencia = Miratix.Business.Utils.Number.ToText(comprobante.Total, "Mi", "MXN");
            }

            this.OrdenCompra = comprobante.OrdenCompra;

            // Type IV with no text for the special-cased RFC, ATZ with 0 for one other listed RFC,
            // and ACE with 0 for all the rest.
            this.ReferenciaIdentificacion = new ReferenciaAditionalIdentificationInfo();
            if (comprobante.Receptor.RFC == "TEX9302097F3")
            {
                this.ReferenciaIdentificacion.Type = "IV";
                this.ReferenciaIdentificacion.Referencia = null;
            }
            else if (comprobante.Receptor.RFC == "CCF121101KQ4")
            {
                this.ReferenciaIdentificacion.Type = "ATZ";
                this.ReferenciaIdentificacion.Referencia = "0";
            }
            else
            {
                this.ReferenciaIdentificacion.Type = "ACE";
                this.ReferenciaIdentificacion.Referencia = "0";
            }

            this.GLN_Comprador = comprobante.GLNBuyer;

            this.FechaDocumento = comprobante.FechaRemision;

            this.GLN_Comprador = comprobante.GLNBuyer;

            this.NumProveedor = comprobante.NumeroProveedor;

            this.GLN_Tienda = comprobante.GLNStore;

            this.Cliente = new ContribuyenteInfo();
            this.Cliente.RazonSocial = comprobante.Receptor.Nombre;

            // The special-cased RFC takes the delivery address (DomicilioEntrega); every other
            // receptor uses the receptor's own address.
            if (comprobante.Receptor.RFC == "TEX9302097F3")
            {
                this.Cliente.Calle = comprobante.DomicilioEntrega.Calle;
                this.Cliente.NumExt = comprobante.DomicilioEntrega.NumeroExterior;
                this.Cliente.NumInt = comprobante.DomicilioEntrega.NumeroInterior;
                this.Cliente.Colonia = comprobante.DomicilioEntrega.Colonia;
                this.Cliente.Localidad = comprobante.DomicilioEntrega.Localidad;
                this.Cliente.CodigoPostal = comprobante.DomicilioEntrega.CodigoPostal;
            }
            else
            {
                this.Cliente.Calle = comprobante.Receptor.Domicilio.Calle;
                this.Cliente.NumExt = comprobante.Receptor.Domicilio.NumeroExterior;
                this.Cliente.NumInt = comprobante.Receptor.Domicilio.NumeroInterior;
                this.Cliente.Colonia = comprobante.Receptor.Domicilio.Colonia;
                this.Cliente.Localidad = comprobante.Receptor.Domicilio.Localidad;
                this.Cliente.CodigoPostal = comprobante.Receptor.Domicilio.CodigoPostal;
            }

            // Only the special-cased RFC gets a buyer contact; for other receptors Contacto is
            // left untouched.
            if (comprobante.Receptor.RFC == "TEX9302097F3")
            {
                this.Contacto = new ContactoInfo();
                this.Contacto.Contacto = "7502";
            }

            if (comprobante.Receptor.RFC == "TEX9302097F3")
            {
                this.Emisor = new ContribuyenteInfo();
                this.Emisor.RazonSocial = comprobante.Emisor.Nombre;
                this.Emisor.Calle = comprobante.Emisor.Domicilio.Calle;
                this.Emisor.NumExt = comprobante.Emisor.Domicilio.NumeroExterior;
                this.Emisor.NumInt = comprobante.Emisor.Domicilio.NumeroInterior;
                this.Emisor.Colonia = comprobante.Emisor.Domicilio.Colonia;
                this.Emisor.Localidad = comprobante.Emisor.Domicilio.Localidad;
                this.Emisor.CodigoPostal = comprobante.Emisor.Domicilio.CodigoPostal;
            }
            else
            {
                // Cleared so that CreateAdenda omits InvoiceCreator for other receptors, even if
                // an earlier load on this instance had set it.
                this.Emisor = null;
            }

            // -1 makes CreateAdenda omit paymentTerms; other receptors carry the voucher's credit
            // days.
            if (comprobante.Receptor.RFC == "TEX9302097F3")
                this.DiasCredito = -1;
            else
                this.DiasCredito = comprobante.DiasCredito;

            if (comprobante.Receptor.RFC == "TEX9302097F3")
                this.CantidadPorcentaje = -1;
            else
                this.CantidadPorcentaje = 0;

            // Descuento holds the voucher-level discount, which feeds totalAmount and baseAmount.
            // It is separate from each line's own Descuento.
            this.SubTotal = comprobante.SubTotal;
            this.Descuento = comprobante.Descuentos;
            this.TotalDescuento = 0;
            this.Total = comprobante.Total;

            this.Productos.Productos.Clear();
            foreach (ComprobanteFiscalDetail c in comprobante.Details)
            {
                ProductoInfo p = new ProductoInfo();
                p.EAN = c.GTIN;
                p.Descripcion = c.Descripcion;
                p.Cantidad = c.Cantidad;

                // -1 drops aditionalQuantity for the special-cased RFC; other receptors get the
                // line's unit factor.
                if (comprobante.Receptor.RFC == "TEX9302097F3")
                    p.CantidadConsumo = -1;
                else
                    p.CantidadConsumo = c.FactorUnidad;

                p.ValorUnitario = c.ValorUnitario;
                p.Descuento = c.Descuento;

                if (comprobante.Receptor.RFC == "TEX9302097F3")
                {
                    p.Referenciadentification = new ReferenciaAditionalIdentificationInfo();
                    p.Referenciadentification.Type = "DQ";
                    p.Referenciadentification.Referencia = comprobante.OrdenCompra;
                }
                else if (comprobante.Receptor.RFC != "FGU830930PD3")
                {
                    p.Referenciadentification = new ReferenciaAditionalIdentificationInfo();
                    p.Referenciadentification.Type = "ON";
                    p.Referenciadentification.Referencia = "0";
                }

                // Only transfers with code 002, which this code treats as IVA, count toward the
                // line tax. Transfers of 1.60 and 0.80 at TasaOCuota 0.16 give MontoImpuesto 2.40
                // and PorcentajeIVA 16. The rate comes from the first transfer only.
                IEnumerable<ComprobanteFiscal.TrasladoConceptoInfo> tras = c.Impuestos.Traslados.Where(r => r.Impuesto == "002");
                if (tras != null && tras.Count() > 0)
                {
                    p.MontoImpuesto = tras.Sum(x => x.Importe);
                    p.PorcentajeIVA = tras.First().TasaOCuota * 100;

                    if (comprobante.Receptor.RFC == "TEX9302097F3")
                    {
                        p.TasaCategoria = "TRASLADADO";
                    }
                }

                this.Productos.Productos.Add(p);
            }

            this.Impuestos = new ImpuestoCollection();
            // Voucher-level 002 transfers merge into one IVA entry. Its amount is their sum, and
            // its rate is the first transfer's TasaOCuota times 100, so 0.16 becomes 16.
            IEnumerable<ComprobanteFiscal.TrasladoInfo> traslados = comprobante.Impuestos.Traslados.Where(r => r.Impuesto == "002");
            if (traslados != null && traslados.Count() > 0)
            {
                ImpuestoInfo imp = new ImpuestoInfo();
                imp.Tipo = "IVA";
                imp.Importe = traslados.Sum(x => x.Importe);
                imp.Porcentaje = traslados.First().TasaOCuota * 100;

                if (comprobante.Receptor.RFC == "TEX9302097F3")
                {
                    imp.Cateogria = "TRASLADADO";
                }

                this.Impuestos.Impuestos.Add(imp);
            }

            if (comprobante.Receptor.RFC == "TEX9302097F3")
            {
                this.TotalCargo = -1;
            }

            //IEPS
            IEnumerable<ComprobanteFiscal.TrasladoInfo> iepsTraslados = comprobante.Impuestos.Traslados.Where(r => r.Impuesto == "003");
            // Transfers with code 003 are collected for every receptor, after the IVA entry, into
            // one entry with a summed amount and no category.
            if (iepsTraslados != null && iepsTraslados.Count() > 0)
            {
                ImpuestoInfo imp = new ImpuestoInfo();
                // Tipo "IEPS" is written by CreateAdenda with type "GST", using the rate of the
                // first traslado.
                imp.Tipo = "IEPS";
                imp.Importe = iepsTraslados.Sum(x => x.Importe);
                imp.Porcentaje = iepsTraslados.First().TasaOCuota * 100;
                this.Impuestos.Impuestos.Add(imp);
            }
        }
    }

    /// <summary>
    /// Holds a name and address used for both the ship-to client and the invoice creator.
    /// CreateAdenda reads Localidad only for shipTo and Colonia only for InvoiceCreator.
    /// </summary>
    public class ContribuyenteInfo
    {
        public string RazonSocial { get; set; }
        public string Calle { get; set; }
        public string NumExt { get; set; }
        public string NumInt { get; set; }
        public string Colonia { get; set; }
        public string Localidad { get; set; }
        public string CodigoPostal { get; set; }
    }

    public class ContactoInfo
    {
        public string Contacto { get; set; }

        /// <summary>
        /// Defaults the contact to the same text that LoadInfo assigns, so a ContactoInfo created
        /// elsewhere writes that value unless it is changed.
        /// </summary>
        public ContactoInfo()
        {
            this.Contacto = "7502";
        }
    }
}

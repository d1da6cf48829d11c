/*
 * Fills an AddendaAMECEInfo from the requestForPayment element under the given XML element. It
 * reads header attributes, identification, amounts, buyer, seller, ship-to and payment terms, then
 * one product per lineItem and one tax per tax element. When the addenda passed in is of another
 * type, CargarAdenda leaves it untouched and returns. GetChar splits the identifier into series
 * and folio, and SubTotal is the total minus every parsed tax amount. CreateInstance supplies the
 * empty object that CargarAdenda later fills.
 */
using Miratix.Business.Contabilidad.AMECE;
using System;
using System.Globalization;
using System.Xml;

namespace Miratix.Business.Contabilidad
{
    public class AddendaAMECE_Converter : AdendaConverter
    {
        public override void CargarAdenda(Addenda adenda, XmlElement xmlElement, XmlNamespaceManager ns)
        {
            if (adenda is AddendaAMECEInfo)
            {
                AddendaAMECEInfo addendaAMECE = (AddendaAMECEInfo)adenda;
                XmlElement cuerpoAdenda;
                XmlNodeList productos, impuestos;

                // A missing requestForPayment child leaves cuerpoAdenda null, so the first
                // GetAttribute call throws NullReferenceException. The same holds for each
                // SelectSingleNode below whose result is dereferenced.
                cuerpoAdenda = (XmlElement)xmlElement.SelectSingleNode("requestForPayment", ns);
                addendaAMECE.Type = cuerpoAdenda.GetAttribute("type");
                addendaAMECE.ContentVersion = cuerpoAdenda.GetAttribute("contentVersion");
                addendaAMECE.DocumentStructureVersion = cuerpoAdenda.GetAttribute("documentStructureVersion");
                addendaAMECE.DocumentStatus = cuerpoAdenda.GetAttribute("documentStatus");
                // ParseExact accepts only the yyyy-MM-dd form of the DeliveryDate attribute; an
                // empty or differently formatted value throws FormatException.
                addendaAMECE.FechaFactura = DateTime.ParseExact(cuerpoAdenda.GetAttribute("DeliveryDate"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // These paths are relative, so they are evaluated from cuerpoAdenda.
                addendaAMECE.TipoDocumento = cuerpoAdenda.SelectSingleNode("requestForPaymentIdentification/entityType", ns).InnerText;
                string serieFolio = cuerpoAdenda.SelectSingleNode("requestForPaymentIdentification/uniqueCreatorIdentification", ns).InnerText;
                string serie = GetChar(serieFolio);
                // The series is the text before the first digit, and the folio is what remains
                // once that text is removed: "AB1234" gives serie "AB" and folio "1234", parsed to
                // 1234. With no leading letters serie is empty and the whole string is parsed.
                // With no digits at all GetChar returns empty, and int.Parse throws on the
                // letters.
                string folio = serie.Length > 0 ? serieFolio.Replace(serie, string.Empty) : serieFolio;
                addendaAMECE.Serie = serie;
                addendaAMECE.Folio = int.Parse(folio);
              
                // decimal.Parse without a format provider uses the current culture, so the
                // amount's decimal separator must match it.
                addendaAMECE.Total = decimal.Parse(cuerpoAdenda.SelectSingleNode("payableAmount/Amount", ns).InnerText);
                addendaAMECE.OrdenCompra = cuerpoAdenda.SelectSingleNode("orderIdentification/referenceIdentification", ns).InnerText;
                addendaAMECE.FechaDocumento = DateTime.ParseExact(cuerpoAdenda.SelectSingleNode("orderIdentification/ReferenceDate", ns).InnerText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                addendaAMECE.GLN_Comprador = cuerpoAdenda.SelectSingleNode("buyer/gln", ns).InnerText;
                addendaAMECE.NumProveedor = cuerpoAdenda.SelectSingleNode("seller/alternatePartyIdentification", ns).InnerText;
                addendaAMECE.GLN_Tienda = cuerpoAdenda.SelectSingleNode("shipTo/gln", ns).InnerText;
                string strcalle = cuerpoAdenda.SelectSingleNode("shipTo/nameAndAddress/streetAddressOne", ns).InnerText;
          
                addendaAMECE.DiasCredito = int.Parse(cuerpoAdenda.SelectSingleNode("paymentTerms/netPayment/paymentTimePeriod/timePeriodDue/value", ns).InnerText);
                // Total is parsed again from the same node, and SubTotal starts from it; each tax
                // amount is subtracted below.
                addendaAMECE.Total = decimal.Parse(cuerpoAdenda.SelectSingleNode("payableAmount/Amount", ns).InnerText);
                addendaAMECE.SubTotal = addendaAMECE.Total;
                // These XPath names have no prefix, so they match only child elements in no
                // namespace, whatever the namespace manager holds.
                productos = cuerpoAdenda.SelectNodes("lineItem");
                if (productos != null)
                {
                    addendaAMECE.Productos = new ProductoCollection();
                    foreach (XmlElement productoAdenda in productos)
                    {
                        ProductoInfo producto = new ProductoInfo();
                        producto.EAN = productoAdenda.SelectSingleNode("tradeItemIdentification/gtin", ns).InnerText;
                        producto.Descripcion = productoAdenda.SelectSingleNode("tradeItemDescriptionInformation/longText", ns).InnerText;
                        producto.Cantidad = decimal.Parse(productoAdenda.SelectSingleNode("invoicedQuantity", ns).InnerText);
                        producto.CantidadConsumo = decimal.Parse(productoAdenda.SelectSingleNode("aditionalQuantity", ns).InnerText);
                        producto.ValorUnitario = decimal.Parse(productoAdenda.SelectSingleNode("grossPrice/Amount", ns).InnerText);
                        // No discount is read from the addenda; every product gets zero.
                        producto.Descuento = Decimal.Zero;
                        producto.PorcentajeIVA = decimal.Parse(productoAdenda.SelectSingleNode("tradeItemTaxInformation/tradeItemTaxAmount/taxPercentage", ns).InnerText);
                        addendaAMECE.Productos.Productos.Add(producto);
                    }
                }
                impuestos = cuerpoAdenda.SelectNodes("tax");
                if (impuestos != null)
                {
                    addendaAMECE.Impuestos = new ImpuestoCollection();
                    foreach (XmlElement impuestoAdenda in impuestos)
                    {
                        AMECE.ImpuestoInfo impuesto = new AMECE.ImpuestoInfo();
                        string tipo = impuestoAdenda.GetAttribute("type");
                        // VAT maps to IVA and GST to IEPS; any other type leaves Tipo unset, while
                        // its amount is still subtracted from SubTotal.
                        if (tipo == "VAT") impuesto.Tipo = "IVA";
                        else if (tipo == "GST") impuesto.Tipo = "IEPS";
                        impuesto.Porcentaje = decimal.Parse(impuestoAdenda.SelectSingleNode("taxPercentage", ns).InnerText);
                        impuesto.Importe = decimal.Parse(impuestoAdenda.SelectSingleNode("taxAmount", ns).InnerText);
                        // For a total of 116 and a single VAT entry of 16, SubTotal ends at 100.
                        addendaAMECE.SubTotal -= impuesto.Importe;
                        addendaAMECE.Impuestos.Impuestos.Add(impuesto);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the characters before the first ASCII digit, for example "F-" from "F-0012". A
        /// string that begins with a digit gives empty, and so does one with no digits at all,
        /// because the loop ends without reaching the return inside the switch.
        /// </summary>
        private string GetChar(string data)
        {
            string character = string.Empty;
            char[] character_array = data.ToCharArray();

            for (int i = 0; i < character_array.Length; i++)
            {
                char f = character_array[i];

                switch (f)
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                        return character;

                    default:
                        character = character + f.ToString();
                        break;
                }
            }
            return string.Empty;
        }

        public override Addenda CreateInstance()
        {
            return new AddendaAMECEInfo();
        }
    }
}

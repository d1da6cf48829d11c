/*
 * Reads an AddendaWalMartInfo from a Documento element whose text is an EDIFACT-style message,
 * with segments ended by apostrophes. CreateInstance supplies the empty addenda that CargarAdenda
 * expects. Header values come from fixed segment positions by stripping known prefixes and
 * suffixes. Buyer and supplier addresses are cut apart at '+', " NO" and ':'. Line items are read
 * in blocks of eight segments, and the totals follow at fixed offsets after the last item. A
 * segment that is out of place or missing makes the parse throw IndexOutOfRangeException,
 * ArgumentOutOfRangeException or FormatException.
 */
using System.Xml;
using System.Collections.Generic;
using System;

namespace Miratix.Business.Contabilidad
{
    public class AddendaWalMartConverter : AdendaConverter
    {
        public override Addenda CreateInstance()
        {
            return new Miratix.Business.Contabilidad.WalMart.AddendaWalMartInfo();
        }

        public override void CargarAdenda(Addenda adenda, XmlElement xmElement, XmlNamespaceManager ns)
        {
            if (adenda is Miratix.Business.Contabilidad.WalMart.AddendaWalMartInfo)
            {
                XmlElement xmlDocumento = (XmlElement)xmElement.SelectSingleNode("Documento");
                // Splitting on the apostrophe yields one entry per segment. The fixed indexes
                // below assume the segments arrive in exactly this order.
                string[] lineas = xmlDocumento.InnerText.Split(new char[] { '\'' });
                Miratix.Business.Contabilidad.WalMart.AddendaWalMartInfo AddendaInfo = (WalMart.AddendaWalMartInfo)adenda;

                // For "BGM+380+12345+9", removing the prefix and then "+9" leaves "12345", which
                // is parsed as Int64.
                AddendaInfo.FolioFactura = Int64.Parse(lineas[2].Replace("BGM+380+", string.Empty).Replace("+9", string.Empty));
                // Once the prefix and the ":204" suffix are removed, the rest must be exactly
                // fourteen digits: year, month, day, hour, minute and second.
                AddendaInfo.FechaFactura = DateTime.ParseExact(lineas[3].Replace("DTM+137:", string.Empty).Replace(":204", string.Empty), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
                AddendaInfo.OrdenCompra = lineas[5].Replace("RFF+ON:", string.Empty);
                // Here the remainder must be exactly eight digits: year, month and day.
                AddendaInfo.FechaOrdenCompra = DateTime.ParseExact(lineas[6].Replace("DTM+171:", string.Empty).Replace(":102", string.Empty), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                AddendaInfo.SerieFactura = lineas[7].Replace("RFF+BT:", string.Empty);
                //Comprador
                string strComprador = lineas[8].Replace("NAD+BY+", string.Empty);
                // After splitting on '+', the buyer tokens are: 0, the EAN with a "::9" suffix; 1,
                // skipped; 2, the name with all colons removed; 3, the address; then locality,
                // state and postal code at 4, 5 and 6.
                string[] tokensComprador = strComprador.Split(new char[]{'+'});
                AddendaInfo.Comprador = new WalMart.EntidadInfo();
                AddendaInfo.Comprador.EAN = tokensComprador[0].Replace("::9", string.Empty);
                AddendaInfo.Comprador.RazonSocial = tokensComprador[2].Replace(":",string.Empty);
                // The address has the form "STREET NO number:neighbourhood", so "REFORMA NO
                // 10:CENTRO" gives Calle "REFORMA", NumExt "10" and Colonia "CENTRO". The cut is
                // made at the first " NO", which can also match inside a word such as " NORTE".
                // Without " NO", IndexOf returns -1 and Substring throws
                // ArgumentOutOfRangeException.
                string calleComprador = tokensComprador[3].Substring(0,tokensComprador[3].IndexOf(" NO"));
                AddendaInfo.Comprador.Calle = calleComprador;
                string numComprador = tokensComprador[3].Replace(calleComprador + " NO ", string.Empty).Split(':')[0];
                AddendaInfo.Comprador.NumExt = numComprador;
                // Colonia is everything after the first colon. With no colon, IndexOf gives -1 and
                // the length works out to the whole token, so the whole address is taken.
                AddendaInfo.Comprador.Colonia = tokensComprador[3].Substring(tokensComprador[3].IndexOf(":") + 1, tokensComprador[3].Length - tokensComprador[3].IndexOf(":") - 1);
                AddendaInfo.Comprador.Localidad = tokensComprador[4];
                AddendaInfo.Comprador.Estado = tokensComprador[5];
                AddendaInfo.Comprador.CodigoPostal = tokensComprador[6];
                AddendaInfo.Comprador.RFC = lineas[9].Replace("RFF+GN:", string.Empty);
                //Proveedor
                strComprador = lineas[10].Replace("NAD+SU+++", string.Empty);
                tokensComprador = strComprador.Split(new char[] { '+' });
                AddendaInfo.Proveedor = new WalMart.EntidadInfo();
                strComprador = lineas[10].Replace("NAD+SU+++", string.Empty);
                tokensComprador = strComprador.Split(new char[] { '+' });
                AddendaInfo.Proveedor.RazonSocial = tokensComprador[0];
                AddendaInfo.Proveedor.Calle = tokensComprador[1].Substring(0, tokensComprador[1].IndexOf(" NO"));
                numComprador = tokensComprador[1].Replace(AddendaInfo.Proveedor.Calle + " NO ", string.Empty);
                // Unlike the buyer's number, this one is cut at the first colon with Substring, so
                // a supplier address with no colon throws ArgumentOutOfRangeException.
                numComprador = numComprador.Substring(0, numComprador.IndexOf(":")); ;
                AddendaInfo.Proveedor.NumExt = numComprador;
                AddendaInfo.Proveedor.Colonia = tokensComprador[1].Substring(tokensComprador[1].IndexOf(":") + 1, tokensComprador[1].Length - tokensComprador[1].IndexOf(":") - 1);
                AddendaInfo.Proveedor.Localidad = tokensComprador[2];
                AddendaInfo.Proveedor.Estado = tokensComprador[3];
                AddendaInfo.Proveedor.CodigoPostal = tokensComprador[4];
 
                AddendaInfo.TipoMoneda = lineas[11].Replace("CUX+2:", string.Empty);//CUX+2:MXN
                // Only the value after the fixed "PAT+1++5:3:D:" prefix is kept, and it must parse
                // as an integer day count.
                AddendaInfo.DiasVencimientoDoc = Int32.Parse(lineas[12].Replace("PAT+1++5:3:D:", string.Empty));

                // Items start at segment 13. numLin is the item number expected in each LIN
                // segment, counting from 1.
                int index = 13;
                int numLin = 1;
                WalMart.ProductoInfo producto = null;
                List<WalMart.ProductoInfo> productos = new List<WalMart.ProductoInfo>();
                while (true)
                { 
                    // A block starts only on a LIN segment. producto is reset to null after each
                    // block, so the first block position that does not hold a LIN segment ends the
                    // loop.
                    if (lineas[index].StartsWith("LIN+"))
                    {
                        producto = new WalMart.ProductoInfo();
                        productos.Add(producto);
                    }
                    if (producto == null)
                        break;
                    // numLin++ builds this item's prefix and then advances the count. For item 1,
                    // "LIN+1++7501234567890:SRV::9" yields CodigoUPC "7501234567890". If the LIN
                    // number differs from the count, the prefix stays in the code.
                    producto.CodigoUPC = lineas[index].Replace("LIN+" + numLin++ + "++", string.Empty).Replace(":SRV::9", string.Empty);
                    producto.Descripcion = lineas[index + 1].Replace("IMD+F++:::", string.Empty);
                    producto.EmpaquetadoCantidad = Decimal.Parse(lineas[index + 2].Replace("QTY+47:", string.Empty).Replace(":CA", string.Empty));
                    producto.UnidadesCantidad = Int32.Parse(lineas[index + 3].Replace("QTY+59:", string.Empty).Replace(":EA", string.Empty));
                    producto.Importe = Decimal.Parse(lineas[index + 4].Replace("MOA+203:", string.Empty).Replace(":EA", string.Empty));
                    producto.ValorUnitario = Decimal.Parse(lineas[index + 5].Replace("PRI+AAA:", string.Empty).Replace("::::CA", string.Empty));
                    producto.PorcentajeIVA = Decimal.Parse(lineas[index + 6].Replace("TAX+7+VAT+++:::", string.Empty));
                    // Only the second colon-separated field is kept: "MOA+124:32.50" becomes
                    // "124:32.50" and then "32.50".
                    producto.ImporteIVA = Decimal.Parse(lineas[index + 7].Replace("MOA+", string.Empty).Split(':')[1]);
                    // Each item spans exactly eight segments, from LIN through the tax amount, so
                    // index moves to where the next LIN would be.
                    index += 8;
                    producto = null;
                }
                // After the loop, index points at the first non-LIN segment. Two segments are
                // skipped there, and total, subtotal, tax rate and tax amount are read from the
                // next four consecutive segments.
                index += 2;
                AddendaInfo.Total = Decimal.Parse(lineas[index].Replace("MOA+9:", string.Empty));
                index++;
                AddendaInfo.SubTotal = Decimal.Parse(lineas[index].Replace("MOA+79:", string.Empty));
                index++;
                AddendaInfo.TasaIVA = Decimal.Parse(lineas[index].Replace("TAX+7+VAT+++:::", string.Empty));
                index++;
                AddendaInfo.ImporteIVA = Decimal.Parse(lineas[index].Replace("MOA+124:", string.Empty));
            }
            else
                throw new Miratix.Kernel.Business.BusinessException("Adenda no soportada por el convertidor");
        }
    }
}

/*
 * Fills a Dalvolio addenda object from the addenda element of a fiscal voucher XML. CargarAdenda
 * finds the DSCargaRemisionProv element and copies the remission header fields, then the order
 * fields, then builds one product for each Articulos element. Every scalar lookup assumes its
 * element exists: a missing node makes InnerText throw NullReferenceException, and a malformed
 * number, boolean or date throws FormatException. Either failure leaves the addenda partly filled.
 */
using System;
using System.Xml;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Converter para la lectura del XmlDocument correpondiente para la generacion de informacion de 
    /// una addenda dalvolio
    /// </summary>
    public class AddendaDalvolioConverter : AdendaConverter
    {
        /// <summary>
        /// Genera los objetos para contener los datos requeridos para la creacion del xml de la addenda
        /// </summary>
        public override void CargarAdenda(Addenda adenda, XmlElement xmlElement, XmlNamespaceManager ns)
        { 
            // Only AddendaDalvolioInfo instances are filled; any other addenda type falls to the
            // else branch and raises a BusinessException.
            if (adenda is Miratix.Business.Contabilidad.Dalvolio.AddendaDalvolioInfo)
            {
                // The test above guarantees this cast succeeds. AddendaInfo is the object the
                // caller passed in, so every assignment below changes the caller's addenda.
                Miratix.Business.Contabilidad.Dalvolio.AddendaDalvolioInfo AddendaInfo = (Dalvolio.AddendaDalvolioInfo)adenda;

                //Cargar informacion de la adenda
                XmlElement DSCargaRemisionProv = (XmlElement)xmlElement.SelectSingleNode("DSCargaRemisionProv", ns);
                // The remission and order paths are relative, so they are evaluated against the
                // children of the element they are called on.
                XmlElement xeRemision = (XmlElement)DSCargaRemisionProv.SelectSingleNode("Remision", ns);

                // GetAttribute returns an empty string when an attribute is absent, so Id and
                // RowOrder never throw here; they simply come out empty.
                AddendaInfo.Id = xeRemision.GetAttribute("Id");
                AddendaInfo.RowOrder = xeRemision.GetAttribute("RowOrder");
                AddendaInfo.NumeroProveedor = xeRemision.SelectSingleNode("Proveedor", ns).InnerText;
                // The remission text is split on hyphens. "A-123" gives Serie "A" and Folio "123".
                // Text with no hyphen gives only Serie, which is then the whole text, and Folio is
                // not set. For "A-123-7", the pieces after the second are dropped.
                string[] folioTokens = xeRemision.SelectSingleNode("Remision", ns).InnerText.Split(new char[] { '-' });
                if (folioTokens.Length >= 1) AddendaInfo.Serie = folioTokens[0];
                if (folioTokens.Length >= 2) AddendaInfo.Folio = folioTokens[1];
                AddendaInfo.Consecutivo = xeRemision.SelectSingleNode("Consecutivo", ns).InnerText;
                // ParseExact needs a four-digit year, a two-digit month and a two-digit day joined
                // by hyphens; a time part or any other layout throws FormatException. The
                // invariant culture makes the result independent of the server's locale.
                AddendaInfo.FechaRemision = DateTime.ParseExact(xeRemision.SelectSingleNode("FechaRemision", ns).InnerText, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                AddendaInfo.GLN_Tienda = xeRemision.SelectSingleNode("Tienda", ns).InnerText;
                AddendaInfo.TipoMoneda = xeRemision.SelectSingleNode("TipoMoneda", ns).InnerText;
                AddendaInfo.TipoBulto = xeRemision.SelectSingleNode("TipoBulto", ns).InnerText; 
                AddendaInfo.EntregaMercancia = xeRemision.SelectSingleNode("EntregaMercancia", ns).InnerText;
                // Boolean.Parse accepts only "true" or "false" in any letter case, so "1" or "0"
                // throws FormatException.
                AddendaInfo.CumpleReqFiscales = Boolean.Parse(xeRemision.SelectSingleNode("CumpleReqFiscales", ns).InnerText);
                // Decimal.Parse uses the current culture. For example, "12.5" reads as 12.5 only
                // where the period is the decimal separator.
                AddendaInfo.CantidadBultos = Decimal.Parse(xeRemision.SelectSingleNode("CantidadBultos", ns).InnerText); 
                AddendaInfo.SubTotal = Decimal.Parse(xeRemision.SelectSingleNode("Subtotal", ns).InnerText); 
                AddendaInfo.Descuentos = Decimal.Parse(xeRemision.SelectSingleNode("Descuentos", ns).InnerText); 
                AddendaInfo.TotalIEPS = Decimal.Parse(xeRemision.SelectSingleNode("IEPS", ns).InnerText); 
                AddendaInfo.TotalIVA = Decimal.Parse(xeRemision.SelectSingleNode("IVA", ns).InnerText); 
                AddendaInfo.OtrosImpuestos = Decimal.Parse(xeRemision.SelectSingleNode("OtrosImpuestos", ns).InnerText); 
                AddendaInfo.Total = Decimal.Parse(xeRemision.SelectSingleNode("Total", ns).InnerText); 
                AddendaInfo.CantidadPedidos = Decimal.Parse(xeRemision.SelectSingleNode("CantidadPedidos", ns).InnerText);
                AddendaInfo.FechaEntregaMercancia = DateTime.ParseExact(xeRemision.SelectSingleNode("FechaEntregaMercancia", ns).InnerText, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                AddendaInfo.Cita = xeRemision.SelectSingleNode("Cita", ns).InnerText;
                AddendaInfo.FolioNotaEntrada = xeRemision.SelectSingleNode("FolioNotaEntrada", ns).InnerText; 

                // The Pedidos block is read after the remission, so Id, RowOrder, Folio and
                // GLN_Tienda end up holding the order values. Serie still comes from the remission
                // folio.
                XmlElement xePedidos = (XmlElement)DSCargaRemisionProv.SelectSingleNode("Pedidos", ns); ;
                AddendaInfo.Id = xePedidos.GetAttribute("Pedido0"); ;
                AddendaInfo.RowOrder = xePedidos.GetAttribute("RowOrder"); ;
                AddendaInfo.Folio = xePedidos.SelectSingleNode("FolioPedido", ns).InnerText;
                AddendaInfo.GLN_Tienda = xePedidos.SelectSingleNode("Tienda", ns).InnerText;
                AddendaInfo.EmitidoProveedor = xePedidos.SelectSingleNode("PedidoEmitidoProveedor", ns).InnerText;

                //Cargar productos
                XmlNodeList articulos = DSCargaRemisionProv.SelectNodes("Articulos", ns);
                // With no Articulos children, Productos is left as it was rather than set to an
                // empty collection.
                if (articulos != null && articulos.Count > 0)
                {
                    // A fresh collection replaces any earlier one, so loading the same addenda
                    // twice does not duplicate products.
                    AddendaInfo.Productos = new Dalvolio.ProductoCollection();
                    foreach (XmlElement xeArticulo in articulos)
                    {
                        //Cargar informacion del articulo
                        Dalvolio.ProductoInfo product = new Dalvolio.ProductoInfo();
                        // These per-article lookups pass no namespace manager, unlike the header
                        // lookups above. They therefore match only child elements with these names
                        // in no namespace.
                        product.EAN = xeArticulo.SelectSingleNode("Codigo").InnerText;
                        product.Cantidad = Decimal.Parse(xeArticulo.SelectSingleNode("Cantidad").InnerText); 
                        product.ValorUnitario = Decimal.Parse(xeArticulo.SelectSingleNode("ValorUnitario").InnerText);
                        product.ValorUnitario = Decimal.Parse(xeArticulo.SelectSingleNode("ValorUnitario").InnerText);
                        product.CostoNeto = Decimal.Parse(xeArticulo.SelectSingleNode("CostoNeto").InnerText); 
                        product.PorcentajeIEPS = Decimal.Parse(xeArticulo.SelectSingleNode("PorcentajeIEPS").InnerText); 
                        product.PorcentajeIVA = Decimal.Parse(xeArticulo.SelectSingleNode("PorcentajeIVA").InnerText);
                        // Products are appended to the collection's inner Productos list in
                        // document order.
                        AddendaInfo.Productos.Productos.Add(product);
                    }
                }
            }
            else
                throw new Kernel.Business.BusinessException("Adenda no soportada por el convertidor");
        }
    }
}

/*
 * Fills an AddendaOxxoInfo from an oxxo:AddendaOXXO element located at or below the given element,
 * after registering the oxxo prefix on the caller's namespace manager. Each header field comes
 * from the text of one child element. Each Articulos/Detalle element becomes a ProductoInfo
 * appended to the instance's existing Productos collection. Addenda of any other type are ignored
 * without error, and CreateInstance supplies the object to fill.
 */
using Miratix.Business.Contabilidad.Oxxo;
using Miratix.Kernel.Business;
using System;
using System.Globalization;
using System.Xml;

namespace Miratix.Business.Contabilidad
{
    public class AddendaOxxoConverter : AdendaConverter
    {
        public override void CargarAdenda(Addenda adenda, XmlElement xmlElement, XmlNamespaceManager ns)
        {
            if(adenda is AddendaOxxoInfo)
            {
                AddendaOxxoInfo adendaOxxo = (AddendaOxxoInfo)adenda;
                // The addenda's elements are in the Oxxo namespace that AddendaOxxoInfo writes; the
                // prefix is registered on the caller's namespace manager.
                ns.AddNamespace("oxxo", "http://www.buzonfiscal.com/schema/xsd/oxxo");
                //Cargando valores de los nodos padre-hijo de la adenda
                adendaOxxo.Version = int.Parse(xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:noVersAdd", ns).InnerText);
                // descendant-or-self:: lets the AddendaOXXO element be xmlElement itself or nested
                // at any depth; when several exist, SelectSingleNode takes the first in document
                // order. A missing child makes InnerText throw NullReferenceException.
                adendaOxxo.ClaseDoc = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:claseDoc", ns).InnerText;
                adendaOxxo.Plaza = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:plaza", ns).InnerText;
                adendaOxxo.TipoProv = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:tipoProv", ns).InnerText;
                adendaOxxo.LocType = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:locType", ns).InnerText;
                adendaOxxo.OrdCompra = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:ordCompra", ns).InnerText;
                adendaOxxo.GLN_Emisor = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:glnEmisor", ns).InnerText;
                adendaOxxo.GLN_Receptor = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:glnReceptor", ns).InnerText;
                adendaOxxo.Moneda = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:moneda", ns).InnerText;
                // Serie and Folio are kept as text here, with no split or numeric parse.
                adendaOxxo.Serie = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:cfdReferenciaSerie", ns).InnerText;
                adendaOxxo.Folio = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:cfdReferenciaFolio", ns).InnerText;
                // Parsed with the current culture, so the decimal separator in importeTotal must
                // match it.
                adendaOxxo.ImporteTotal = decimal.Parse(xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:importeTotal", ns).InnerText);
                adendaOxxo.TipoValidacion = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:tipoValidacion", ns).InnerText;
                adendaOxxo.FuenteNota = xmlElement.SelectSingleNode("descendant-or-self::oxxo:AddendaOXXO/oxxo:fuenteNota", ns).InnerText;

                // Detail lines are read relative to the given element as well, so only lines
                // under that path within it are included.
                XmlNodeList productosAdenda = xmlElement.SelectNodes("descendant-or-self::oxxo:AddendaOXXO/oxxo:Articulos/oxxo:Detalle", ns);

                //Cargando productos de la adenda
                foreach (XmlElement productoAdenda in productosAdenda)
                {
                    ProductoInfo producto = new ProductoInfo();

                    // Only the yyyy-MM-dd form is accepted; any other text in fechaEntrega throws
                    // FormatException.
                    producto.FechaEntrega = DateTime.ParseExact(productoAdenda.SelectSingleNode("oxxo:fechaEntrega", ns).InnerText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    producto.NombreTienda = productoAdenda.SelectSingleNode("oxxo:nombreTienda", ns).InnerText;
                    // The number from numProducto is stored in the EAN property.
                    producto.EAN = productoAdenda.SelectSingleNode("oxxo:numProducto", ns).InnerText;
                    producto.Descripcion = productoAdenda.SelectSingleNode("oxxo:descripcion", ns).InnerText;
                    producto.UnidadMedida = productoAdenda.SelectSingleNode("oxxo:unidadMedida", ns).InnerText;
                    producto.Cantidad = decimal.Parse(productoAdenda.SelectSingleNode("oxxo:cantidad", ns).InnerText);
                    producto.PorcentajeIVA = decimal.Parse(productoAdenda.SelectSingleNode("oxxo:porcIva", ns).InnerText);
                    producto.MontoIVA = decimal.Parse(productoAdenda.SelectSingleNode("oxxo:montoIva", ns).InnerText);
                    // The net amount is read as given; it is not checked against quantity, price
                    // or IVA.
                    producto.ImporteNeto = decimal.Parse(productoAdenda.SelectSingleNode("oxxo:importeNeto", ns).InnerText);

                    // This method never creates Productos, so the collection must already exist on
                    // the instance passed in, or this line throws.
                    adendaOxxo.Productos.Productos.Add(producto);
                }      
            }
        }

        public override Addenda CreateInstance()
        {
            return new AddendaOxxoInfo();
        }
    }
}

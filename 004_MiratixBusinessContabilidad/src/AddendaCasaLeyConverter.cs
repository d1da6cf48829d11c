/*
 * Fills an AddendaCasaLeyInfo from the cley:ADDENDA_CLEY child of the given element. General
 * attributes come from that element, header values from MERCADERIAS/PA, and one ProductoInfo from
 * each DETALLE element, with its barcode and article code read from child elements. The cley
 * prefix is registered on the caller's namespace manager before any query uses it. Any other
 * addenda type raises a BusinessException, and CreateInstance supplies the object to fill.
 */
using Miratix.Business.Contabilidad.CasaLey;
using Miratix.Kernel.Business;
using System;
using System.Globalization;
using System.Xml;

namespace Miratix.Business.Contabilidad
{
    public class AddendaCasaLeyConverter : AdendaConverter
    {
        public override void CargarAdenda(Addenda adenda, XmlElement xmlElement, XmlNamespaceManager ns)
        {
            if(adenda is AddendaCasaLeyInfo)
            {
                string uriCley = "http://servicios.casaley.com.mx/factura_electronica";
                // Registration changes the caller's manager, so the cley prefix stays available
                // after this call returns.
                ns.AddNamespace("cley", uriCley);

                XmlElement adendaCley;
                XmlElement cuerpoAdenda;

                // The path is relative and has no axis, so ADDENDA_CLEY must be a direct child of
                // xmlElement; otherwise adendaCley is null and the next line throws.
                adendaCley = (XmlElement)xmlElement.SelectSingleNode("cley:ADDENDA_CLEY", ns);
                var adendaCasaLey = (AddendaCasaLeyInfo)adenda;
                //Propiedades generales
                adendaCasaLey.Correo = adendaCley.GetAttribute("CORREO");
                adendaCasaLey.Version = decimal.Parse(adendaCley.GetAttribute("VERSION"));
                //Atributos del cuerpo de la adenda
                cuerpoAdenda = (XmlElement)adendaCley.SelectSingleNode("cley:MERCADERIAS", ns);
                var cabeceraAdenda = (XmlElement)cuerpoAdenda.SelectSingleNode("cley:PA", ns);
                adendaCasaLey.Proveedor = cabeceraAdenda.GetAttribute("PROVEEDOR");
                adendaCasaLey.GLN_Tienda = cabeceraAdenda.GetAttribute("CENTRO");
                adendaCasaLey.OrdenCompra = cabeceraAdenda.GetAttribute("NUMERO_ENTRADA");
                // The entry date is read in the yyyy-MM-dd form that AddendaCasaLeyInfo.CreateAdenda writes.
                adendaCasaLey.Fecha = DateTime.ParseExact(cabeceraAdenda.GetAttribute("FECHA_DE_ENTRADA"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                adendaCasaLey.GLN_Comprador = cabeceraAdenda.GetAttribute("PROVEEDOR_SAP");
                adendaCasaLey.IdDocumento = cabeceraAdenda.GetAttribute("NO_REMISION");
                // Numeric attributes go through decimal.Parse or int.Parse with the current
                // culture. An absent attribute yields an empty string, which throws
                // FormatException.
                adendaCasaLey.Descuento = decimal.Parse(cabeceraAdenda.GetAttribute("DESCUENTO"));
                //Productos
                var productosAdenda = cuerpoAdenda.SelectNodes("cley:DETALLE", ns);
                // Productos is only created when there is at least one DETALLE. With none the loop
                // below never runs, so Add is never reached on a collection this code did not
                // create.
                if (productosAdenda.Count > 0)
                    adendaCasaLey.Productos = new ProductoCollection();

                foreach (XmlElement productoAdenda in productosAdenda)
                {
                    ProductoInfo producto = new ProductoInfo();

                    producto.Descuento = decimal.Parse(productoAdenda.GetAttribute("DESCUENTO"));
                    producto.Renglon = int.Parse(productoAdenda.GetAttribute("RENGLON"));
                    producto.Cantidad = decimal.Parse(productoAdenda.GetAttribute("CANTIDAD"));
                    producto.UMC = productoAdenda.GetAttribute("UMC");
                    producto.ValorUnitario = decimal.Parse(productoAdenda.GetAttribute("PRECIO_LISTA"));
                    producto.ImporteIVA = decimal.Parse(productoAdenda.GetAttribute("IMPUESTO_IVA"));
                    producto.ImporteIEPS = decimal.Parse(productoAdenda.GetAttribute("IMPUESTO_IEPS"));
                    producto.TasaIVA = decimal.Parse(productoAdenda.GetAttribute("TASA_IVA"));
                    producto.TasaIEPS = decimal.Parse(productoAdenda.GetAttribute("TASA_IEPS"));

                    // Each DETALLE must contain CODBAR_ARTICULO and CLEY_ARTICULO children, or the
                    // GetAttribute call on the null result throws.
                    var codigoBarras = (XmlElement)productoAdenda.SelectSingleNode("cley:CODBAR_ARTICULO", ns);
                    producto.CodigoBarra = codigoBarras.GetAttribute("COD_BAR");

                    var codigoArticulo = (XmlElement)productoAdenda.SelectSingleNode("cley:CLEY_ARTICULO", ns);
                    producto.CodigoArticulo = codigoArticulo.GetAttribute("COD_ARTICULO");

                    adendaCasaLey.Productos.Productos.Add(producto);
                }
            }
            else
                throw new BusinessException("Adenda no soportada por el convertidor");
        }

        public override Addenda CreateInstance()
        {
            return new AddendaCasaLeyInfo();
        }
    }
}

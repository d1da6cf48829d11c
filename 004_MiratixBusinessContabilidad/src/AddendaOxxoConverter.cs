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
            // Any other addenda type is ignored with no error.
            if(adenda is AddendaOxxoInfo)
            {
                AddendaOxxoInfo adendaOxxo = (AddendaOxxoInfo)adenda;
                //Cargando valores de los nodos padre-hijo de la adenda
                adendaOxxo.Version = int.Parse(xmlElement.SelectSingleNode("/AddendaOXXO/noVersAdd").InnerText);
                adendaOxxo.ClaseDoc = xmlElement.SelectSingleNode("/AddendaOXXO/claseDoc").InnerText;
                adendaOxxo.Plaza = xmlElement.SelectSingleNode("/AddendaOXXO/plaza").InnerText;
                adendaOxxo.TipoProv = xmlElement.SelectSingleNode("/AddendaOXXO/tipoProv").InnerText;
                adendaOxxo.LocType = xmlElement.SelectSingleNode("/AddendaOXXO/locType").InnerText;
                adendaOxxo.OrdCompra = xmlElement.SelectSingleNode("/AddendaOXXO/ordCompra").InnerText;
                adendaOxxo.GLN_Emisor = xmlElement.SelectSingleNode("/AddendaOXXO/glnEmisor").InnerText;
                adendaOxxo.GLN_Receptor = xmlElement.SelectSingleNode("/AddendaOXXO/glnReceptor").InnerText;
                adendaOxxo.Moneda = xmlElement.SelectSingleNode("/AddendaOXXO/moneda").InnerText;
                adendaOxxo.Serie = xmlElement.SelectSingleNode("/AddendaOXXO/cfdReferenciaSerie").InnerText;
                adendaOxxo.Folio = xmlElement.SelectSingleNode("/AddendaOXXO/cfdReferenciaFolio").InnerText;
                adendaOxxo.ImporteTotal = decimal.Parse(xmlElement.SelectSingleNode("/AddendaOXXO/importeTotal").InnerText);
                adendaOxxo.TipoValidacion = xmlElement.SelectSingleNode("/AddendaOXXO/tipoValidacion").InnerText;
                adendaOxxo.FuenteNota = xmlElement.SelectSingleNode("/AddendaOXXO/fuenteNota").InnerText;

                // Detail lines are read with a root-based path as well, so lines from anywhere in
                // the document under that path are included.
                XmlNodeList productosAdenda = xmlElement.SelectNodes("/AddendaOXXO/Articulos/Detalle");

                //Cargando productos de la adenda
                foreach (XmlElement productoAdenda in productosAdenda)
                {
                    ProductoInfo producto = new ProductoInfo();

                    // The date must be exactly yyyy-MM-dd.
                    producto.FechaEntrega = DateTime.ParseExact(productoAdenda.SelectSingleNode("/fechaEntrega").InnerText, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    producto.NombreTienda = productoAdenda.SelectSingleNode("/nombreTienda", ns).InnerText;
                    producto.EAN = productoAdenda.SelectSingleNode("/numProducto", ns).InnerText;
                    producto.Descripcion = productoAdenda.SelectSingleNode("/descripcion", ns).InnerText;
                    producto.UnidadMedida = productoAdenda.SelectSingleNode("/unidadMedida", ns).InnerText;
                    producto.Cantidad = decimal.Parse(productoAdenda.SelectSingleNode("/cantidad", ns).InnerText);
                    producto.PorcentajeIVA = decimal.Parse(productoAdenda.SelectSingleNode("/porcIva", ns).InnerText);
                    producto.MontoIVA = decimal.Parse(productoAdenda.SelectSingleNode("/montoIva", ns).InnerText);
                    producto.ImporteNeto = decimal.Parse(productoAdenda.SelectSingleNode("/importeNeto", ns).InnerText);

                    // Adds to adendaOxxo.Productos, which must already exist because this
                    // converter never creates it.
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

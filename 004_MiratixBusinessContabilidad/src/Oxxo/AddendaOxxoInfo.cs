/*
 * Converts a ComprobanteFiscalInfo into an AddendaOXXO element whose children all sit in one fixed
 * XML namespace. LoadInfo copies the order number, currency code, Serie, Folio and total onto the
 * instance and rebuilds its product list, one ProductoInfo per detail line with that line's IVA
 * amount and rate. CreateAdenda then writes the header fields followed by an Articulos element
 * holding one Detalle per product. Header values that LoadInfo does not set come from the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Miratix.Kernel;
using System.Data.SqlClient;
using System.Data;


namespace Miratix.Business.Contabilidad.Oxxo
{
    /// <summary>
    /// Its properties hold both the loaded data and the header fields of the output. The product
    /// list is a settable property, so it can be replaced or set to null between calls.
    /// </summary>
    public class AddendaOxxoInfo : Addenda
    {
        public int Version { get; set; }
        public string ClaseDoc { get; set; }
        public string Plaza { get; set; }
        public string TipoProv { get; set; }
        public string LocType { get; set; }
        public string OrdCompra { get; set; }
        public string GLN_Emisor { get; set; }
        public string GLN_Receptor { get; set; }
        public string Moneda { get; set; }
        public string Serie { get; set; }
        public string Folio { get; set; }
        public decimal ImporteTotal { get; set; }
        public string TipoValidacion { get; set; }
        public string FuenteNota { get; set; }
        public ProductoCollection Productos { get; set; }

        /// <summary>
        /// Defaults for the header fields LoadInfo leaves alone. Moneda's "MXN" is only a starting
        /// value, replaced by the comprobante's currency code on load. Plaza starts empty, which
        /// yields an empty plaza element unless a caller sets it.
        /// </summary>
        public AddendaOxxoInfo()
        {
            Version             = 1;
            ClaseDoc            = "1";
            Plaza               = string.Empty;
            TipoProv            = "02";
            LocType             = "C";
            GLN_Emisor          = "7504003708008";
            GLN_Receptor        = "7507003300005";
            Moneda              = "MXN";
            TipoValidacion      = "1";
            FuenteNota          = "1";
            Productos           = new ProductoCollection();
        }

        public override void CreateAdenda(XmlDocument xmlDoc, XmlElement xmlAdenda, string ns)
        {
            // Every element in this addenda is created with this namespace URI.
            string NSOXXO     = "http://www.buzonfiscal.com/schema/xsd/oxxo";

            #region Elementos OXXOV
            XmlElement xmlElemento_AddendaOxxo = xmlDoc.CreateElement("AddendaOXXO", NSOXXO);

            XmlElement xmlElemento_noVersAdd = xmlDoc.CreateElement("noVersAdd", NSOXXO);
            XmlElement xmlElemento_claseDoc = xmlDoc.CreateElement("claseDoc", NSOXXO);
            XmlElement xmlElemento_plaza = xmlDoc.CreateElement("plaza", NSOXXO);
            XmlElement xmlElemento_tipoProv = xmlDoc.CreateElement("tipoProv", NSOXXO);
            XmlElement xmlElemento_locType = xmlDoc.CreateElement("locType", NSOXXO);
            XmlElement xmlElemento_ordCompra = xmlDoc.CreateElement("ordCompra", NSOXXO);
            XmlElement xmlElemento_glnEmisor = xmlDoc.CreateElement("glnEmisor", NSOXXO);
            XmlElement xmlElemento_glnReceptor = xmlDoc.CreateElement("glnReceptor", NSOXXO);
            XmlElement xmlElemento_moneda = xmlDoc.CreateElement("moneda", NSOXXO);
            XmlElement xmlElemento_cfdReferenciaSerie = xmlDoc.CreateElement("cfdReferenciaSerie", NSOXXO);
            XmlElement xmlElemento_cfdReferenciaFolio = xmlDoc.CreateElement("cfdReferenciaFolio", NSOXXO);
            XmlElement xmlElemento_importeTotal = xmlDoc.CreateElement("importeTotal", NSOXXO);
            XmlElement xmlElemento_tipoValidacion = xmlDoc.CreateElement("tipoValidacion", NSOXXO);
            XmlElement xmlElemento_fuenteNota = xmlDoc.CreateElement("fuenteNota", NSOXXO);

            // "n0" is the culture-aware number format with no decimals, so Version 1 prints "1"
            // but 1000 would print with a group separator, such as "1,000".
            xmlElemento_noVersAdd.InnerText = this.Version.ToString("n0");
            xmlElemento_claseDoc.InnerText = this.ClaseDoc;
            xmlElemento_plaza.InnerText = this.Plaza;
            xmlElemento_tipoProv.InnerText = this.TipoProv;
            xmlElemento_locType.InnerText = this.LocType;
            xmlElemento_ordCompra.InnerText = this.OrdCompra;
            xmlElemento_glnEmisor.InnerText = this.GLN_Emisor;
            xmlElemento_glnReceptor.InnerText = this.GLN_Receptor;
            xmlElemento_moneda.InnerText = this.Moneda;
            xmlElemento_cfdReferenciaSerie.InnerText = this.Serie;
            xmlElemento_cfdReferenciaFolio.InnerText = this.Folio;
            // Prints at least one integer digit and exactly two decimals, so a total of 1160.5
            // prints "1160.50".
            xmlElemento_importeTotal.InnerText = this.ImporteTotal.ToString("##0.00");
            xmlElemento_tipoValidacion.InnerText = this.TipoValidacion;
            xmlElemento_fuenteNota.InnerText = this.FuenteNota;


            //Elementos de Articulos
            XmlElement xmlElemento_Articulos = xmlDoc.CreateElement("Articulos", NSOXXO);

            // Covers Productos set to null through its setter. In that case Articulos is still
            // appended, but with no children.
            if (this.Productos != null)
            {
                foreach (var producto in this.Productos.Productos)
                {
                    XmlElement xmlElemento_Detalle = xmlDoc.CreateElement("Detalle", NSOXXO);

                    XmlElement xmlElemento_fechaEntrega   = xmlDoc.CreateElement("fechaEntrega", NSOXXO);
                    XmlElement xmlElemento_nombreTienda   = xmlDoc.CreateElement("nombreTienda", NSOXXO);
                    XmlElement xmlElemento_numProducto    = xmlDoc.CreateElement("numProducto", NSOXXO); //EAN
                    XmlElement xmlElemento_descripcion    = xmlDoc.CreateElement("descripcion", NSOXXO);
                    XmlElement xmlElemento_unidadMedida   = xmlDoc.CreateElement("unidadMedida", NSOXXO);
                    XmlElement xmlElemento_cantidad       = xmlDoc.CreateElement("cantidad", NSOXXO);
                    XmlElement xmlElemento_porcIva        = xmlDoc.CreateElement("porcIva", NSOXXO);
                    XmlElement xmlElemento_montoIva       = xmlDoc.CreateElement("montoIva", NSOXXO);
                    XmlElement xmlElemento_importeNeto    = xmlDoc.CreateElement("importeNeto", NSOXXO);

                    // Each Detalle repeats the delivery date that LoadInfo copied from the
                    // comprobante, formatted without the time.
                    xmlElemento_fechaEntrega.InnerText = producto.FechaEntrega.ToString("yyyy-MM-dd");
                    xmlElemento_nombreTienda.InnerText = producto.NombreTienda;
                    xmlElemento_numProducto.InnerText = producto.EAN;
                    xmlElemento_descripcion.InnerText = producto.Descripcion;
                    xmlElemento_unidadMedida.InnerText = producto.UnidadMedida;
                    xmlElemento_cantidad.InnerText = producto.Cantidad.ToString("##0.00");
                    // PorcentajeIVA already holds a percentage, so 16 prints "16.00". MontoIVA and
                    // ImporteNeto are money amounts using the same format.
                    xmlElemento_porcIva.InnerText = producto.PorcentajeIVA.ToString("##0.00");
                    xmlElemento_montoIva.InnerText = producto.MontoIVA.ToString("##0.00");
                    xmlElemento_importeNeto.InnerText = producto.ImporteNeto.ToString("##0.00");

                    //Agregamos los elementos al detalle
                    xmlElemento_Detalle.AppendChild(xmlElemento_fechaEntrega);
                    xmlElemento_Detalle.AppendChild(xmlElemento_nombreTienda);
                    xmlElemento_Detalle.AppendChild(xmlElemento_numProducto);
                    xmlElemento_Detalle.AppendChild(xmlElemento_descripcion);
                    xmlElemento_Detalle.AppendChild(xmlElemento_unidadMedida);
                    xmlElemento_Detalle.AppendChild(xmlElemento_cantidad);
                    xmlElemento_Detalle.AppendChild(xmlElemento_porcIva);
                    xmlElemento_Detalle.AppendChild(xmlElemento_montoIva);
                    xmlElemento_Detalle.AppendChild(xmlElemento_importeNeto);

                    xmlElemento_Articulos.AppendChild(xmlElemento_Detalle);
                }
            }
            //Agregamos los elementos de productos (articulos)
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_noVersAdd);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_claseDoc);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_plaza);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_tipoProv);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_locType);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_ordCompra);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_glnEmisor);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_glnReceptor);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_moneda);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_cfdReferenciaSerie);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_cfdReferenciaFolio);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_importeTotal);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_tipoValidacion);
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_fuenteNota);
            // Articulos always comes last, after the fourteen header fields, even when it has no
            // Detalle children.
            xmlElemento_AddendaOxxo.AppendChild(xmlElemento_Articulos);

            #endregion
            xmlAdenda.AppendChild(xmlElemento_AddendaOxxo);
        }

        /// <summary>
        /// Copies the header values and rebuilds the product list from the comprobante's Details.
        /// The remaining header fields keep their current values.
        /// </summary>
        public override void LoadInfo(ComprobanteFiscalInfo comprobante)
        {
            this.OrdCompra      = comprobante.OrdenCompra;
            this.Moneda         = comprobante.Divisa.Code;
            this.Serie          = comprobante.Serie;
            this.Folio          = comprobante.Folio.ToString();
            this.ImporteTotal   = comprobante.Total;
            // Cleared first so a repeated load replaces the lines instead of appending to them.
            // This line needs Productos to be non-null.
            this.Productos.Productos.Clear();

            foreach (ComprobanteFiscalDetail detalle in comprobante.Details)
            {
                ProductoInfo producto   = new ProductoInfo();
                producto.FechaEntrega   = comprobante.FechaEntrega;
                producto.EAN            = detalle.GTIN;
                producto.Descripcion    = detalle.Descripcion;
                producto.UnidadMedida   = detalle.UnidadMedida;
                producto.Cantidad       = detalle.Cantidad;

                // The "002" traslados of the line: their Importe values are summed into MontoIVA,
                // while the rate comes from the first one only, times 100 (0.16 becomes 16). With
                // none, both stay 0 on the new ProductoInfo.
                IEnumerable<ComprobanteFiscal.TrasladoConceptoInfo> collIVAxProducto = detalle.Impuestos.Traslados.Where(r => r.Impuesto == "002");
                if (collIVAxProducto != null && collIVAxProducto.Count() > 0)
                {
                    producto.MontoIVA       = collIVAxProducto.Sum(x => x.Importe);
                    producto.PorcentajeIVA  = collIVAxProducto.First().TasaOCuota * 100;
                }
                // The gross line amount plus transferred taxes, minus the discount: ValorUnitario
                // 10, Cantidad 5, ImpuestosTrasladados 8 and Descuento 2 give 50 + 8 - 2 = 56.
                producto.ImporteNeto = (detalle.ValorUnitario * detalle.Cantidad) + detalle.ImpuestosTrasladados - detalle.Descuento;

                this.Productos.Productos.Add(producto);
            }
        }
    }

    /// <summary>
    /// Same shape as the collection in the Dalvolio namespace, but a separate type holding this
    /// namespace's ProductoInfo. Cantidad is the entry count.
    /// </summary>
    public class ProductoCollection
    {
        public List<ProductoInfo> Productos;

        public int Cantidad
        {
            get { return Productos.Count; }
        }

        public ProductoCollection()
        {
            Productos = new List<ProductoInfo>();
        }
    }

    /// <summary>
    /// One Detalle row. Its amounts are per line, not per unit: MontoIVA is the line's IVA, and
    /// ImporteNeto is the line total after taxes and discount.
    /// </summary>
    public class ProductoInfo
    {
        public DateTime FechaEntrega { get; set; }
        public string NombreTienda { get; set; }
        public string EAN { get; set; }
        public string Descripcion { get; set; }
        public string UnidadMedida { get; set; }
        public decimal Cantidad { get; set; }
        public decimal PorcentajeIVA { get; set; }
        public decimal MontoIVA { get; set; }
        public decimal ImporteNeto { get; set; }
    }
}

/*
 * Turns a ComprobanteFiscalInfo into a DSCargaRemisionProv addenda block. LoadInfo copies header
 * values, per-tax-code totals and one ProductoInfo per detail line into the object's properties
 * and its ProductoCollection. CreateAdenda then reads that shared state and writes, under
 * xmlAdenda, a Remision element, one Pedidos element and one Articulos element per product. The
 * two calls must run in that order, because CreateAdenda trims Serie and Folio, which stay null
 * until LoadInfo or a caller sets them. Properties that LoadInfo does not touch keep the
 * constructor defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Miratix;

namespace Miratix.Business.Contabilidad.Dalvolio
{
    /// <summary>
    /// Its properties hold both the loaded data and the values written to XML. An instance can be
    /// loaded again because LoadInfo clears the product list, but a tax total with no matching
    /// traslado keeps its earlier value.
    /// </summary>
    public class AddendaDalvolioInfo : Addenda
    {
        public string Id { get; set; }
        public string RowOrder { get; set; }
        
        public string NumeroProveedor { get; set; }
        public string Serie { get; set; }
        public string Folio { get; set; }
        public string Consecutivo { get; set; }
        public DateTime FechaRemision { get; set; }
        public string GLN_Tienda { get; set; }
        public string TipoMoneda { get; set; }
        public string TipoBulto { get; set; }
        public string EntregaMercancia { get; set; }
        public bool CumpleReqFiscales { get; set; }
        public decimal CantidadBultos { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Descuentos { get; set; }
        public decimal TotalIEPS { get; set; }
        public decimal TotalIVA { get; set; }
        public decimal OtrosImpuestos { get; set; }
        public decimal Total { get; set; }
        public decimal CantidadPedidos { get; set; }
        public DateTime FechaEntregaMercancia { get; set; }
        public string Cita { get; set; }
        public string OrdenCompra { get; set; }
        public string EmitidoProveedor { get; set; }
        public string FolioNotaEntrada { get; set; }
        /// <summary>
        /// Article lines, declared as a field rather than a property. LoadInfo empties and refills
        /// its list, and CreateAdenda writes one Articulos element per entry and uses the entry
        /// count as CantidadArticulos.
        /// </summary>
        public ProductoCollection Productos;
        
        /// <summary>
        /// These are fixed values for the fields LoadInfo never sets, such as Id "Remision0", Cita
        /// "0" and EmitidoProveedor "SI". Descuentos and OtrosImpuestos start at 0 and
        /// CantidadPedidos at 1, so the numeric fields have something to format before any load.
        /// </summary>
        public AddendaDalvolioInfo()
        {
            this.Id                    = "Remision0";
            this.RowOrder              = "0";
                        
            this.Consecutivo           = "0";
            this.TipoMoneda            = "1";
            this.TipoBulto             = "1";
            this.EntregaMercancia      = "1";
            this.CumpleReqFiscales     = true;
            this.Descuentos            = 0;
            this.CantidadPedidos       = 1;
            this.Cita                  = "0";
            this.EmitidoProveedor      = "SI";
            this.OtrosImpuestos        = 0;

            this.Productos             = new ProductoCollection();
        }
        /// <summary>
        /// Builds the tree top-down: each block's children are created, filled from the properties
        /// and appended, so the order of the AppendChild calls is the order of the children in the
        /// output. The proveedor number, the Serie-Folio text and GLN_Tienda are repeated in every
        /// block.
        /// </summary>
        public override void CreateAdenda(XmlDocument xmlDoc, XmlElement xmlAdenda, string ns)
        {
            // Root of this addenda; it is attached to xmlAdenda only from inside the article loop
            // at the end of the method.
            XmlElement xmlElemento_DSCargaRemisionProv = xmlDoc.CreateElement("DSCargaRemisionProv");

            // This shares its element name with the child created a few lines down: the outer
            // Remision carries the Id and RowOrder attributes, while the inner one holds the
            // Serie-Folio text.
            XmlElement xmlElemento_DSCargaRemisionProv_Remision= xmlDoc.CreateElement("Remision");
            xmlElemento_DSCargaRemisionProv_Remision.SetAttribute("Id", Id);
            xmlElemento_DSCargaRemisionProv_Remision.SetAttribute("RowOrder", RowOrder);

            XmlElement xmlElemento_DSCargaRemisionProv_Remision_Proveedor = xmlDoc.CreateElement("Proveedor");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_Remision = xmlDoc.CreateElement("Remision");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_Consecutivo = xmlDoc.CreateElement("Consecutivo");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_FechaRemision = xmlDoc.CreateElement("FechaRemision");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_Tienda = xmlDoc.CreateElement("Tienda");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_TipoMoneda = xmlDoc.CreateElement("TipoMoneda");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_TipoBulto = xmlDoc.CreateElement("TipoBulto");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_EntregaMercancia = xmlDoc.CreateElement("EntregaMercancia");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_CumpleReqFiscales = xmlDoc.CreateElement("CumpleReqFiscales");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_CantidadBultos = xmlDoc.CreateElement("CantidadBultos");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_Subtotal = xmlDoc.CreateElement("Subtotal");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_Descuentos = xmlDoc.CreateElement("Descuentos");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_IEPS = xmlDoc.CreateElement("IEPS");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_IVA = xmlDoc.CreateElement("IVA");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_OtrosImpuestos = xmlDoc.CreateElement("OtrosImpuestos");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_Total = xmlDoc.CreateElement("Total");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_CantidadPedidos = xmlDoc.CreateElement("CantidadPedidos");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_FechaEntregaMercancia= xmlDoc.CreateElement("FechaEntregaMercancia");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_Cita = xmlDoc.CreateElement("Cita");
            XmlElement xmlElemento_DSCargaRemisionProv_Remision_FolioNotaEntrada = xmlDoc.CreateElement("FolioNotaEntrada");

            xmlElemento_DSCargaRemisionProv_Remision_Proveedor.InnerText               = NumeroProveedor;
            // Serie and Folio are trimmed and joined with a hyphen, so Serie " A " and Folio "123"
            // give "A-123". A null Serie or Folio throws NullReferenceException here.
            xmlElemento_DSCargaRemisionProv_Remision_Remision.InnerText                = this.Serie.Trim() + "-" + this.Folio.Trim();
            xmlElemento_DSCargaRemisionProv_Remision_Consecutivo.InnerText             = this.Consecutivo;
            // The custom format keeps only the date, so any time part of FechaRemision is dropped.
            xmlElemento_DSCargaRemisionProv_Remision_FechaRemision.InnerText           = this.FechaRemision.ToString("yyyy-MM-dd");
            xmlElemento_DSCargaRemisionProv_Remision_Tienda.InnerText                  = this.GLN_Tienda;
            xmlElemento_DSCargaRemisionProv_Remision_TipoMoneda.InnerText              = this.TipoMoneda;
            xmlElemento_DSCargaRemisionProv_Remision_TipoBulto.InnerText               = this.TipoBulto;
            xmlElemento_DSCargaRemisionProv_Remision_EntregaMercancia.InnerText        = this.EntregaMercancia;
            // Literal lowercase text is written because bool.ToString() would give "True" or
            // "False".
            xmlElemento_DSCargaRemisionProv_Remision_CumpleReqFiscales.InnerText       = this.CumpleReqFiscales ? "true" : "false";
            // "##0.00" always prints at least one integer digit and exactly two decimals, so 8
            // gives "8.00" and 0.126 gives "0.13". The decimal separator follows the current
            // culture.
            xmlElemento_DSCargaRemisionProv_Remision_CantidadBultos.InnerText          = this.CantidadBultos.ToString("##0.00");
            // This element carries the amount net of discounts, while Descuentos repeats the
            // discount on its own: SubTotal 1000 with Descuentos 50 gives "950.00" here and
            // "50.00" in the next element.
            xmlElemento_DSCargaRemisionProv_Remision_Subtotal.InnerText                = (this.SubTotal - this.Descuentos).ToString("##0.00");
            xmlElemento_DSCargaRemisionProv_Remision_Descuentos.InnerText              = this.Descuentos.ToString("##0.00");
            xmlElemento_DSCargaRemisionProv_Remision_IEPS.InnerText                    = this.TotalIEPS.ToString("##0.00");
            xmlElemento_DSCargaRemisionProv_Remision_IVA.InnerText                     = this.TotalIVA.ToString("##0.00");
            xmlElemento_DSCargaRemisionProv_Remision_OtrosImpuestos.InnerText          = this.OtrosImpuestos.ToString("##0.00");
            xmlElemento_DSCargaRemisionProv_Remision_Total.InnerText                   = this.Total.ToString("##0.00");
            // "##0" rounds to a whole number, so the default CantidadPedidos of 1 prints "1".
            xmlElemento_DSCargaRemisionProv_Remision_CantidadPedidos.InnerText         = this.CantidadPedidos.ToString("##0");
            xmlElemento_DSCargaRemisionProv_Remision_FechaEntregaMercancia.InnerText   = this.FechaEntregaMercancia.ToString("yyyy-MM-dd");
            xmlElemento_DSCargaRemisionProv_Remision_Cita.InnerText                    = this.Cita;
            xmlElemento_DSCargaRemisionProv_Remision_FolioNotaEntrada.InnerText        = this.OrdenCompra;

            //Agregamos los elementos a la Remision
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_Proveedor);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_Remision);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_Consecutivo);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_FechaRemision);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_Tienda);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_TipoMoneda);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_TipoBulto);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_EntregaMercancia);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_CumpleReqFiscales);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_CantidadBultos);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_Subtotal);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_Descuentos);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_IEPS);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_IVA);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_OtrosImpuestos);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_Total);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_CantidadPedidos);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_FechaEntregaMercancia);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_Cita);
            xmlElemento_DSCargaRemisionProv_Remision.AppendChild(xmlElemento_DSCargaRemisionProv_Remision_FolioNotaEntrada);

            xmlElemento_DSCargaRemisionProv.AppendChild(xmlElemento_DSCargaRemisionProv_Remision);
            //Creacion de Pedido
            XmlElement xmlElemento_DSCargaRemisionProv_Pedido = xmlDoc.CreateElement("Pedidos");
            // Exactly one Pedidos element is written per call, with a fixed Id "Pedido0" and
            // RowOrder "0" rather than the instance's Id and RowOrder.
            xmlElemento_DSCargaRemisionProv_Pedido.SetAttribute("Id", "Pedido0");
            xmlElemento_DSCargaRemisionProv_Pedido.SetAttribute("RowOrder", "0");

            XmlElement xmlElemento_DSCargaRemisionProv_Pedido_Proveedor = xmlDoc.CreateElement("Proveedor");
            XmlElement xmlElemento_DSCargaRemisionProv_Pedido_Remision = xmlDoc.CreateElement("Remision");
            XmlElement xmlElemento_DSCargaRemisionProv_Pedido_FolioPedido = xmlDoc.CreateElement("FolioPedido");
            XmlElement xmlElemento_DSCargaRemisionProv_Pedido_Tienda= xmlDoc.CreateElement("Tienda");
            XmlElement xmlElemento_DSCargaRemisionProv_Pedido_CantidadArticulos = xmlDoc.CreateElement("CantidadArticulos");
            XmlElement xmlElemento_DSCargaRemisionProv_Pedido_PedidoEmitidoProveedor = xmlDoc.CreateElement("PedidoEmitidoProveedor");
            
            xmlElemento_DSCargaRemisionProv_Pedido_Proveedor.InnerText                = this.NumeroProveedor;
            xmlElemento_DSCargaRemisionProv_Pedido_Remision.InnerText                 = this.Serie.Trim() + "-" + this.Folio;
            xmlElemento_DSCargaRemisionProv_Pedido_FolioPedido.InnerText              = this.OrdenCompra;
            xmlElemento_DSCargaRemisionProv_Pedido_Tienda.InnerText                   = this.GLN_Tienda;
            // Productos.Cantidad is the number of product lines, not the sum of their quantities.
            // Three lines of 2, 5 and 1 units give "3" here, while CantidadBultos prints "8.00".
            xmlElemento_DSCargaRemisionProv_Pedido_CantidadArticulos.InnerText        = this.Productos.Cantidad.ToString("#0");
            xmlElemento_DSCargaRemisionProv_Pedido_PedidoEmitidoProveedor.InnerText   = this.EmitidoProveedor;

            //Agregamos los elementos a los Pedidos
            xmlElemento_DSCargaRemisionProv_Pedido.AppendChild(xmlElemento_DSCargaRemisionProv_Pedido_Proveedor);
            xmlElemento_DSCargaRemisionProv_Pedido.AppendChild(xmlElemento_DSCargaRemisionProv_Pedido_Remision);
            xmlElemento_DSCargaRemisionProv_Pedido.AppendChild(xmlElemento_DSCargaRemisionProv_Pedido_FolioPedido);
            xmlElemento_DSCargaRemisionProv_Pedido.AppendChild(xmlElemento_DSCargaRemisionProv_Pedido_Tienda);
            xmlElemento_DSCargaRemisionProv_Pedido.AppendChild(xmlElemento_DSCargaRemisionProv_Pedido_CantidadArticulos);
            xmlElemento_DSCargaRemisionProv_Pedido.AppendChild(xmlElemento_DSCargaRemisionProv_Pedido_PedidoEmitidoProveedor);


            xmlElemento_DSCargaRemisionProv.AppendChild(xmlElemento_DSCargaRemisionProv_Pedido);

            //Creamos los Articulos
            int rowOrder = 0;
            // Articles are numbered from zero in list order, giving Ids "Articulo0", "Articulo1"
            // and so on, with RowOrder taken from the same counter.
            foreach (ProductoInfo producto in this.Productos.Productos)
            {
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos = xmlDoc.CreateElement("Articulos");
                xmlElemento_DSCargaRemisionProv_Articulos.SetAttribute("Id", "Articulo" + rowOrder.ToString());
                xmlElemento_DSCargaRemisionProv_Articulos.SetAttribute("RowOrder", rowOrder.ToString());

                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_Proveedor = xmlDoc.CreateElement("Proveedor");
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_Remision = xmlDoc.CreateElement("Remision");
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_FolioPedido = xmlDoc.CreateElement("FolioPedido");
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_Tienda = xmlDoc.CreateElement("Tienda");
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_Codigo = xmlDoc.CreateElement("Codigo");
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_CantidadUnidadCompra = xmlDoc.CreateElement("CantidadUnidadCompra");
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_CostoNetoUnidadCompra = xmlDoc.CreateElement("CostoNetoUnidadCompra");
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_PorcentajeIEPS = xmlDoc.CreateElement("PorcentajeIEPS");
                XmlElement xmlElemento_DSCargaRemisionProv_Articulos_PorcentajeIVA = xmlDoc.CreateElement("PorcentajeIVA");

                xmlElemento_DSCargaRemisionProv_Articulos_Proveedor.InnerText               = this.NumeroProveedor;
                xmlElemento_DSCargaRemisionProv_Articulos_Remision.InnerText                = this.Serie.Trim() + "-" + this.Folio.ToString();
                xmlElemento_DSCargaRemisionProv_Articulos_FolioPedido.InnerText             = this.OrdenCompra;
                xmlElemento_DSCargaRemisionProv_Articulos_Tienda.InnerText                  = this.GLN_Tienda;
                xmlElemento_DSCargaRemisionProv_Articulos_Codigo.InnerText                  = producto.EAN;
                // "##.00" has no required integer digit, so 12 prints "12.00" but 0.5 prints
                // ".50".
                xmlElemento_DSCargaRemisionProv_Articulos_CantidadUnidadCompra.InnerText    = producto.Cantidad.ToString("##.00");
                xmlElemento_DSCargaRemisionProv_Articulos_CostoNetoUnidadCompra.InnerText   = producto.CostoNeto.ToString("##0.00");
                xmlElemento_DSCargaRemisionProv_Articulos_PorcentajeIEPS.InnerText          = producto.PorcentajeIEPS.ToString("##0.00");
                // PorcentajeIVA is already scaled by 100 in LoadInfo, so a rate of 0.16 prints
                // "16.00".
                xmlElemento_DSCargaRemisionProv_Articulos_PorcentajeIVA.InnerText           = producto.PorcentajeIVA.ToString("##0.00");
                
                //Agregamos los elementos los articulos
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_Proveedor);
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_Remision);
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_FolioPedido);
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_Tienda);
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_Codigo);
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_CantidadUnidadCompra);
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_CostoNetoUnidadCompra);
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_PorcentajeIEPS);
                xmlElemento_DSCargaRemisionProv_Articulos.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos_PorcentajeIVA);

                xmlElemento_DSCargaRemisionProv.AppendChild(xmlElemento_DSCargaRemisionProv_Articulos);

                rowOrder++;

                // This runs once per product. XmlNode.AppendChild moves a node that already has a
                // parent, so the single root still ends up under xmlAdenda only once. With an
                // empty product list this line never runs and nothing is added to xmlAdenda.
                xmlAdenda.AppendChild(xmlElemento_DSCargaRemisionProv);
            } 
        }
        /// <summary>
        /// Copies the comprobante's values onto this instance. Tax totals come from the
        /// comprobante-level traslados, and article lines come from its Details.
        /// </summary>
        public override void LoadInfo(ComprobanteFiscalInfo comprobante)
        {
            this.NumeroProveedor       = comprobante.NumeroProveedor;
            this.Serie                 = comprobante.Serie;
            // Converted to text so CreateAdenda can join it to Serie.
            this.Folio                 = comprobante.Folio.ToString();
            this.FechaRemision         = comprobante.FechaRemision;
            this.GLN_Tienda            = comprobante.GLNStore;
            // The total quantity over all detail lines: quantities 2, 5 and 1 give 8, and no
            // details give 0.
            this.CantidadBultos        = comprobante.Details.Sum(r => r.Cantidad);
            this.SubTotal              = comprobante.SubTotal;
            this.Descuentos            = comprobante.Descuentos;

            // Traslados with tax code "003" are summed into TotalIEPS. If none match, the property
            // is left as it was: 0 on a new instance, or the value from an earlier LoadInfo on a
            // reused one.
            IEnumerable<ComprobanteFiscal.TrasladoInfo> collIEPS = comprobante.Impuestos.Traslados.Where(r => r.Impuesto == "003");
            if (collIEPS != null && collIEPS.Count() > 0)
            {
                 this.TotalIEPS    = collIEPS.Sum(x => x.Importe);
            }
            // The same rule applies to code "002", whose traslados are summed into TotalIVA.
            IEnumerable<ComprobanteFiscal.TrasladoInfo> collIVA = comprobante.Impuestos.Traslados.Where(r => r.Impuesto == "002");
            if (collIVA != null && collIVA.Count() > 0)
            {
                this.TotalIVA    = collIVA.Sum(x => x.Importe);
            }
            // Every traslado whose code is neither "002" nor "003" falls in here, so each traslado
            // counts toward exactly one of the three totals.
            IEnumerable<ComprobanteFiscal.TrasladoInfo> collOtros = comprobante.Impuestos.Traslados.Where(r => r.Impuesto != "002" && r.Impuesto != "003");
            if (collOtros != null && collOtros.Count() > 0)
            {
                this.OtrosImpuestos   = collOtros.Sum(x =>  x.Importe);
            }
            this.Total                 = comprobante.Total;
            this.FechaEntregaMercancia = comprobante.FechaEntrega;
            this.OrdenCompra           = comprobante.OrdenCompra;
            // The list is emptied first so that loading twice does not duplicate article lines.
            this.Productos.Productos.Clear();
            foreach(ComprobanteFiscalDetail detalle in comprobante.Details)
            {
                ProductoInfo producto   = new ProductoInfo();
                producto.EAN            = detalle.GTIN;
                producto.Cantidad       = detalle.Cantidad;
                producto.ValorUnitario  = detalle.ValorUnitario;
                // Per-unit cost with the line discount spread evenly: ValorUnitario 100, Descuento
                // 30 and Cantidad 3 give 90. A line with Cantidad 0 throws DivideByZeroException,
                // because decimal division has no infinity.
                producto.CostoNeto      = detalle.ValorUnitario - (detalle.Descuento / detalle.Cantidad);

                IEnumerable<ComprobanteFiscal.TrasladoConceptoInfo> collIVAxProd = detalle.Impuestos.Traslados.Where(r => r.Impuesto == "002");
                if (collIVAxProd != null && collIVAxProd.Count() > 0)
                {
                    // Only the first "002" traslado of the line sets the rate, stored as a
                    // percentage, so TasaOCuota 0.16 becomes 16. A line without one keeps 0.
                    producto.PorcentajeIVA = collIVAxProd.First().TasaOCuota*100;
                }
                this.Productos.Productos.Add(producto); 
            }
        }
    }

    
    /// <summary>
    /// Wraps a list of article lines. Cantidad reports the entry count, and the constructor creates
    /// the list empty so entries can be added right away.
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
    /// One article line as written in an Articulos block. CostoNeto is per unit after discount, and
    /// PorcentajeIVA is already a percentage.
    /// </summary>
    public class ProductoInfo
    {
        public string EAN { get; set; }
        public decimal Cantidad { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal CostoNeto { get; set; }
        public decimal PorcentajeIEPS { get; set; }
        public decimal PorcentajeIVA { get; set; }
    }
}

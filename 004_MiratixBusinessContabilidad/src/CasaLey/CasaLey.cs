/*
 * Builds a retailer-specific addenda XML block for an electronic invoice. LoadInfo copies header
 * fields and line data from a ComprobanteFiscalInfo into this object, turning each detail into a
 * ProductoInfo with per-unit discount and IVA figures. CreateAdenda then writes that state as an
 * ADDENDA_CLEY element with a MERCADERIAS child that holds one PA header and one DETALLE per
 * product. The two methods share state only through the properties, so LoadInfo (or manual
 * assignment) must run before CreateAdenda. GetXsd supplies the schema the output is meant to
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Miratix.Data;

namespace Miratix.Business.Contabilidad.CasaLey
{
    public class AddendaCasaLeyInfo : Addenda
    {
        #region Propiedades de Clase

        //Propiedades comunes de la addenda
        public new string Correo { get; set; }
        public decimal Version { get; set; }

        //Propiedades propias de la addenda
        public string Proveedor { get; set; }
        public string GLN_Tienda { get; set; }
        public string OrdenCompra { get; set; }
        public DateTime Fecha { get; set; }
        public string GLN_Comprador { get; set; }
        public string IdDocumento { get; set; }
        public decimal Descuento { get; set; }

        //Clase para el manejo de los productos
        public ProductoCollection Productos { get; set; }

        #endregion

        /// <summary>
        /// Version starts at 1, which is written as "1.0". The product list starts empty, so
        /// LoadInfo can clear and refill it without a null check.
        /// </summary>
        public AddendaCasaLeyInfo()
            : base()
        {
            Version = 1;
            Productos = new ProductoCollection();
        }

        /// <summary>
        /// Appends one ADDENDA_CLEY element under xmlAdenda. Proveedor, GLN_Tienda and OrdenCompra
        /// must be non-null, because PadLeft and Trim are called on them.
        /// </summary>
        public override void CreateAdenda(XmlDocument xmlDoc, System.Xml.XmlElement xmlAdenda, string ns)
        {
            //Namespace addenda
            XmlNamespaceManager namespaces = new XmlNamespaceManager(xmlDoc.NameTable);
            string nsaddenda = "http://servicios.casaley.com.mx/factura_electronica";
            namespaces.AddNamespace("cley", nsaddenda);

            //Agregar nodo general Addenda
            System.Xml.XmlElement node = xmlDoc.CreateElement("cley:ADDENDA_CLEY", nsaddenda);

            //Atributos del schema de la addenda
            System.Xml.XmlAttribute schemaAttribute = xmlDoc.CreateAttribute("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
            // The schemaLocation value pairs the addenda namespace with the location of its XSD,
            // separated by a space, as the XML Schema instance attribute requires.
            schemaAttribute.Value = "http://servicios.casaley.com.mx/factura_electronica http://servicios.casaley.com.mx/factura_electronica/XSD_ADDENDA_CASALEY.xsd";

            node.Attributes.Append(schemaAttribute);

            node.SetAttribute("xmlns:cley", "http://servicios.casaley.com.mx/factura_electronica");
            node.SetAttribute("xmlns:xs", "http://www.w3.org/2001/XMLSchema");
            node.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");

            node.SetAttribute("CORREO", this.Correo);
            node.SetAttribute("VERSION", this.Version.ToString("0.0"));

            //Agregar nodo mercaderias
            System.Xml.XmlElement nodeMercaderias = xmlDoc.CreateElement("cley:MERCADERIAS", nsaddenda);

            //Agregar encabezado de mercaderia
            System.Xml.XmlElement nodePA = xmlDoc.CreateElement("cley:PA", nsaddenda);

            // Left-pads to ten characters with zeros, so "4512" becomes "0000004512". Values
            // already ten characters or longer are left unchanged.
            nodePA.SetAttribute("PROVEEDOR", this.Proveedor.PadLeft(10, '0'));
            nodePA.SetAttribute("CENTRO", this.GLN_Tienda.Trim());
            // OrdenCompra was already padded in LoadInfo, and padding it again leaves it the same.
            nodePA.SetAttribute("NUMERO_ENTRADA", this.OrdenCompra.PadLeft(10, '0'));
            nodePA.SetAttribute("FECHA_DE_ENTRADA", this.Fecha.ToString("yyyy-MM-dd"));
            nodePA.SetAttribute("PROVEEDOR_SAP", this.GLN_Comprador);
            nodePA.SetAttribute("NO_REMISION", this.IdDocumento);
            nodePA.SetAttribute("DESCUENTO", this.Descuento.ToString("0.00"));

            nodeMercaderias.AppendChild(nodePA);

            //Agregar los productos
            if (this.Productos != null)
            {
                // Row numbers are counted here from 1 in list order, not taken from
                // ProductoInfo.Renglon.
                int renglon = 1;
                foreach (ProductoInfo prod in this.Productos.Productos)
                {
                    //Detalle
                    System.Xml.XmlElement nodeProducto = xmlDoc.CreateElement("cley:DETALLE", nsaddenda);
                    nodeProducto.SetAttribute("DESCUENTO", prod.Descuento.ToString("0.00"));
                    nodeProducto.SetAttribute("RENGLON", renglon.ToString("0"));
                    nodeProducto.SetAttribute("CANTIDAD", prod.Cantidad.ToString("0.00"));
                    nodeProducto.SetAttribute("UMC", prod.UMC);
                    nodeProducto.SetAttribute("PRECIO_LISTA", prod.ValorUnitario.ToString("0.00"));
                    nodeProducto.SetAttribute("IMPUESTO_IVA", prod.ImporteIVA.ToString("0.00"));
                    nodeProducto.SetAttribute("IMPUESTO_IEPS", prod.ImporteIEPS.ToString("0.00"));
                    // Rates are stored as percentages, so a stored 16 is written as "16", and any
                    // fractional part is rounded off by the "0" format.
                    nodeProducto.SetAttribute("TASA_IVA", prod.TasaIVA.ToString("0"));
                    nodeProducto.SetAttribute("TASA_IEPS", prod.TasaIEPS.ToString("0"));

                    System.Xml.XmlElement nodeEanProducto = xmlDoc.CreateElement("cley:CODBAR_ARTICULO", nsaddenda);
                    System.Xml.XmlElement nodeArticuloProducto = xmlDoc.CreateElement("cley:CLEY_ARTICULO", nsaddenda);

                    // Both child elements carry the product GTIN, because LoadInfo copies it into
                    // CodigoBarra and CodigoArticulo alike.
                    nodeEanProducto.SetAttribute("COD_BAR", prod.CodigoBarra);
                    nodeArticuloProducto.SetAttribute("COD_ARTICULO", prod.CodigoArticulo);

                    nodeProducto.AppendChild(nodeEanProducto);
                    nodeProducto.AppendChild(nodeArticuloProducto);

                    nodeMercaderias.AppendChild(nodeProducto);
                    renglon++;
                }
            }

            node.AppendChild(nodeMercaderias);

            xmlAdenda.AppendChild(node);
        }

        /// <summary>
        /// Overwrites this object's fields from the fiscal document. Calling it again replaces the
        /// product list rather than appending to it.
        /// </summary>
        public override void LoadInfo(ComprobanteFiscalInfo comprobante)
        {
            this.Correo = comprobante.AddendaEmail;
            this.Proveedor = comprobante.NumeroProveedor;
            this.GLN_Tienda = comprobante.GLNStore;
            this.OrdenCompra = comprobante.OrdenCompra.PadLeft(10, '0');
            // The time of day is dropped, and only the date is later written as yyyy-MM-dd.
            this.Fecha = comprobante.Fecha.Date;
            // Only an empty string is replaced by the default buyer code, so a null GLNBuyer stays
            // null.
            this.GLN_Comprador = (comprobante.GLNBuyer == string.Empty) ? "0001000318" : comprobante.GLNBuyer;
            this.IdDocumento = comprobante.NumRemision;
            this.Descuento = comprobante.Descuentos;

            int renglon = 1;

            this.Productos.Productos.Clear();

            foreach (var prod in comprobante.Details)
            {
                ProductoInfo prodInfo = new ProductoInfo();
                // Turns the line's total discount into a per-unit amount; for example, 30 over 12
                // units gives 2.5. A Cantidad of zero throws DivideByZeroException.
                prodInfo.Descuento = (prod.Descuento / prod.Cantidad);
                prodInfo.Renglon = renglon++;
                prodInfo.Cantidad = prod.Cantidad;
                prodInfo.UMC = "CAJA";
                prodInfo.ValorUnitario = prod.ValorUnitario;

                // Selects the transferred taxes with code 002, the IVA entries. If none match,
                // ImporteIVA and TasaIVA keep their default of 0.
                var impuestosTrasladados = prod.Impuestos.Traslados.Where(r => r.Impuesto == "002");

                if (impuestosTrasladados != null && impuestosTrasladados.Count() > 0)
                {
                    // Only the first IVA entry is used. Its amount is divided per unit, so 19.20
                    // over 12 units gives 1.60, and a TasaOCuota of 0.16 becomes 16.
                    prodInfo.ImporteIVA = impuestosTrasladados.First().Importe / prod.Cantidad;
                    prodInfo.TasaIVA = impuestosTrasladados.First().TasaOCuota * 100;
                }
                
                var impuestosTrasladadosIEPS = prod.Impuestos.Traslados.Where(r => r.Impuesto == "003");

                if (impuestosTrasladadosIEPS != null && impuestosTrasladadosIEPS.Count() > 0)
                {
                    // Unlike IVA, the IEPS amount is the sum of all matching entries for the whole
                    // line, not divided by Cantidad. The rate comes from the first entry only.
                    prodInfo.ImporteIEPS = impuestosTrasladadosIEPS.Sum(x => x.Importe);
                    prodInfo.TasaIEPS = impuestosTrasladadosIEPS.First().TasaOCuota * 100;
                }

                prodInfo.CodigoBarra = prod.GTIN;
                prodInfo.CodigoArticulo = prod.GTIN;

                this.Productos.Productos.Add(prodInfo);
            }
         }

        public override string GetXsd()
        {
            // Returns the schema text embedded in the assembly's resources.
            return Miratix.Business.Contabilidad.Properties.Resources.casa_ley_xsd;
        }
    }

    #region Clases propias de la addenda

    public class ProductoCollection
    {
        /// <summary>
        /// Public list that LoadInfo fills and CreateAdenda walks, and Cantidad reports its count.
        /// </summary>
        public List<ProductoInfo> Productos;

        public int Cantidad
        {
            get
            {
                return this.Productos.Count;
            }
        }

        public ProductoCollection()
        {
            this.Productos = new List<ProductoInfo>();
        }
    }

    public class ProductoInfo
    {
        public decimal Descuento { get; set; }
        public int Renglon { get; set; }
        public decimal Cantidad { get; set; }
        public string UMC { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal ImporteIVA { get; set; }
        public decimal ImporteIEPS { get; set; }
        public decimal TasaIVA { get; set; }
        public decimal TasaIEPS { get; set; }
        public string CodigoBarra { get; set; }
        public string CodigoArticulo { get; set; }
    }
    #endregion

}

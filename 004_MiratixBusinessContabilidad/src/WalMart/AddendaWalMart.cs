/*
 * Builds an EDIFACT INVOIC interchange from an invoice and stores it as the text of one XML
 * element in an addenda. LoadInfo copies the header, the party addresses, the line details and the
 * tax totals from a ComprobanteFiscalInfo into this object's properties. CreateAdenda then reads
 * those properties and joins fixed-layout segments into one string, each ending in an apostrophe.
 * It strips separators from free-text fields, counts the segments for the UNT trailer, and appends
 * the result under xmlAdenda. CreateAdenda dereferences Proveedor, Comprador and Productos, so
 * they must be filled before it runs.
 */
using Miratix.Business.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Miratix.Business.Contabilidad.WalMart
{
    /// <summary>
    /// One line item. PorcentajeIVA starts at 16 and keeps that value when LoadInfo finds no
    /// matching traslado for the detail.
    /// </summary>
    public class ProductoInfo
    {
        public string CodigoUPC { get; set; }
        public string Descripcion { get; set; }
        public decimal EmpaquetadoCantidad { get; set; }
        public decimal UnidadesCantidad { get; set; }
        public decimal Importe { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal PorcentajeIVA { get; set; }
        public decimal ImporteIVA { get; set; }
        public ProductoInfo() { PorcentajeIVA = 16; }
    }
    public class ProductoCollection
    {
        public List<ProductoInfo> Productos;
        /// <summary>
        /// Reads the live list, so it tracks every Add and Clear.
        /// </summary>
        public int Cantidad { get { return Productos.Count; } }
        public ProductoCollection() { Productos = new List<ProductoInfo>(); }
    }
    public class AddendaWalMartInfo : Addenda
    {
        public string SerieFactura { get; set; }
        public long FolioFactura { get; set; }
        public DateTime FechaFactura { get; set; }
        public decimal Importe { get; set; }
        public string OrdenCompra { get; set; }
        public DateTime FechaOrdenCompra { get; set; }
        public EntidadInfo Comprador { get; set; }
        public EntidadInfo Proveedor { get; set; }
        public string GLNTienda { get; set; }
        public string NombreLugarEntrega { get; set; }
        public string CalleEntrega { get; set; }
        public string NumExtEntrega { get; set; }
        public string ColoniaEntrega { get; set; }
        public string CiudadEntrega { get; set; }
        public string EntidadEntrega { get; set; }
        public string CodigoPotalEntrega { get; set; }
        public string NumeroProveedor { get; set; }
        public string TipoMoneda { get; set; }
        public int DiasVencimientoDoc { get; set; }
        public ProductoCollection Productos { get; set; }
        public decimal Total { get; set; }
        public decimal SubTotal { get; set; }
        public decimal TasaIVA { get; set; }
        public decimal ImporteIVA { get; set; }
        /// <summary>
        /// Sets defaults: TipoMoneda starts as "MXN" until LoadInfo overwrites it, and Productos
        /// starts as an empty collection so the item loop has something to walk.
        /// </summary>
        public AddendaWalMartInfo()
        {
            TipoMoneda = "MXN";
            Productos = new ProductoCollection();
        }
        public override void CreateAdenda(XmlDocument xmlDoc, XmlElement xmlAdenda, string ns)
        {
            // Removes every character except letters, digits, space, period and comma. That
            // includes the ' + : separators, so cleaned text cannot split or shift segments. For
            // example, "Av. Juárez #12-B" becomes "Av. Jurez 12B".
            Regex r = new Regex(@"(?:[^a-z0-9 .,])",
               RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            string documento = string.Empty;
            // Interchange header: the sender is the supplier RFC, the recipient id is fixed, the
            // date is yyMMdd with a fixed time part, and the folio serves as the control
            // reference.
            documento += "UNB+UNOB:1+" + this.Proveedor.RFC + ":ZZ+925485MX00:8+" + this.FechaFactura.ToString("yyMMdd") + ":1000+" + this.FolioFactura + "'";
            documento += "UNH+" + this.FolioFactura + "+INVOIC:D:01B:UN:AMC002'";
            documento += "BGM+380+" + this.FolioFactura + "+9'";
            documento += "DTM+137:" + this.FechaFactura.ToString("yyyyMMddHHmmss") + ":204'";
            // Free-text segment holding Number.ToText applied to Total.
            documento += "FTX+ZZZ+++" + Miratix.Business.Utils.Number.ToText(this.Total, "Ma", "MXN") + "'";
            documento += "RFF+ON:" + this.OrdenCompra + "'";
            documento += "DTM+171:" + this.FechaOrdenCompra.ToString("yyyyMMdd") + ":102'";
            documento += "RFF+BT:" + this.SerieFactura + "'";
            
            string RazonSocial = string.Empty;
            string nombre = this.Comprador.RazonSocial;
            if (nombre.Length > 35)
            {
                RazonSocial += nombre.Substring(0, 35);
                RazonSocial += ":" + nombre.Substring(35, nombre.Length - 35);
            }
            // The buyer party and its GN reference are fixed literals. The Comprador values set by
            // LoadInfo are not written into the document.
            documento += "NAD+BY+7507003100001::9++NUEVA WAL MART DE MEXICO S DE RL DE:CV+NEXTENGO NO 78:SANTA CRUZ ACAYUCAN+AZCAPOTZALCO+DF+02770'";
            documento += "RFF+GN:NWM9709244W4'";
            // Supplier address is built as name + street " NO " number : colonia + city + state +
            // postal code. Only the text parts pass through r.
            documento += "NAD+SU+++" + r.Replace(this.Proveedor.RazonSocial, string.Empty) + "+" + r.Replace(this.Proveedor.Calle, string.Empty) + " NO " + this.Proveedor.NumExt + ":" + r.Replace(this.Proveedor.Colonia, string.Empty) + "+" + r.Replace(this.Proveedor.Localidad, string.Empty) + "+" + r.Replace(this.Proveedor.Estado, string.Empty) + "+" + this.Proveedor.CodigoPostal + "'";
            documento += "RFF+GN:" + this.Proveedor.RFC + "'";
            documento += "RFF+IA:" + this.NumeroProveedor + "'";
            documento += "NAD+ST+" + this.GLNTienda + "::9++" + r.Replace(this.NombreLugarEntrega, string.Empty) + "+" + r.Replace(this.CalleEntrega, string.Empty) + " NO " + this.NumExtEntrega + ":" + r.Replace(this.ColoniaEntrega, string.Empty) + "+" + r.Replace(this.CiudadEntrega, string.Empty) + "+" + r.Replace(this.EntidadEntrega, string.Empty) + "+" + this.CodigoPotalEntrega + "'";
            documento += "CUX+2:" + this.TipoMoneda + ":4'";
            // Payment terms carry DiasVencimientoDoc as the number of days.
            documento += "PAT+1++5:3:D:" + this.DiasVencimientoDoc + "'";
           
            // Post-increment numbers the LIN segments 1, 2, 3… in list order.
            int item = 1;
            foreach (ProductoInfo p in this.Productos.Productos)
            {
                // Each product writes eight segments: LIN, IMD, two QTY, MOA, PRI, TAX and MOA.
                documento += "LIN+" + item++ + "++" + p.CodigoUPC + ":SRV::9'";
                documento += "IMD+F++:::" + r.Replace(p.Descripcion, string.Empty) + "'";
                documento += "QTY+47:" + p.EmpaquetadoCantidad + ":CA'";
                documento += "QTY+59:" + p.UnidadesCantidad + ":EA'";
                // "f2" pads to two decimals, so 12.5 is written as 12.50.
                documento += "MOA+203:" + p.Importe.ToString("f2") + "'";
                documento += "PRI+AAA:" + p.ValorUnitario.ToString("f2") + "::::CA'";
                documento += "TAX+7+VAT+++:::" + p.PorcentajeIVA.ToString("f2") + "'";
                documento += "MOA+124:" + p.ImporteIVA.ToString("f2") + "'";
            }
            documento += "UNS+S'";
            // The item count is the number of products, which matches the number of LIN segments
            // written.
            documento += "CNT+2:" + this.Productos.Productos.Count() + "'";
            documento += "MOA+9:" + this.Total + "'";
            documento += "MOA+79:" + this.SubTotal.ToString("f2") + "'";
            documento += "MOA+125:" + this.SubTotal.ToString("f2") + "'";
            documento += "TAX+7+VAT+++:::" + this.TasaIVA.ToString("f2") + "'";
            documento += "MOA+124:" + this.ImporteIVA.ToString("f2") + "'";
            // Each segment ends in an apostrophe, so Split gives one empty trailing piece and
            // subtracting 1 leaves the segments written so far, UNB to the last MOA. UNB lies
            // outside the message but UNT is counted, so this equals the UNH-to-UNT count. With
            // one product: 16 header segments + 8 item + 7 trailer = 31, Split returns 32, and
            // UNT+31 is written.
            int NumSegmentos = documento.Split('\'').Length;
            // UNT and UNZ reuse the folio, matching the references opened in UNH and UNB.
            documento += "UNT+" + (NumSegmentos - 1) + "+" + this.FolioFactura + "'";
            documento += "UNZ+1+" + this.FolioFactura + "'";
            // The whole interchange goes into one Documento element. Setting InnerText escapes any
            // XML-special characters.
            XmlElement child = xmlDoc.CreateElement("Documento");
            child.InnerText = documento;
            xmlAdenda.AppendChild(child);

        }
        /// <summary>
        /// Fills every property CreateAdenda reads, so it must run before CreateAdenda. It
        /// overwrites earlier values except the two IVA totals, which keep their old values when no
        /// matching tax is found.
        /// </summary>
        public override void LoadInfo(ComprobanteFiscalInfo comprobante)
        {
            this.SerieFactura = comprobante.Serie;
            this.FolioFactura = comprobante.Folio;
            this.FechaFactura = comprobante.FechaAfectacion.DateTime;
            this.Importe = comprobante.Total;
            this.OrdenCompra = comprobante.OrdenCompra;
            this.FechaOrdenCompra = comprobante.FechaOrdenCompra;
            this.NumeroProveedor = comprobante.NumeroProveedor;

            this.Comprador = new EntidadInfo();
            this.Comprador.RazonSocial = comprobante.Receptor.Nombre;
            this.Comprador.RFC = comprobante.Receptor.RFC;
            this.Comprador.EAN = comprobante.GLNBuyer;
            // A missing receptor address is replaced with an empty DomicilioInfo on the passed
            // comprobante itself, so the reads below get nulls instead of throwing.
            if (comprobante.Receptor.Domicilio == null) comprobante.Receptor.Domicilio = new ComprobanteFiscal.DomicilioInfo();
            this.Comprador.NumExt = comprobante.Receptor.Domicilio.NumeroExterior;
            this.Comprador.Calle = comprobante.Receptor.Domicilio.Calle;
            this.Comprador.Colonia = comprobante.Receptor.Domicilio.Colonia;
            this.Comprador.Localidad = comprobante.Receptor.Domicilio.Localidad;
            this.Comprador.Estado = comprobante.Receptor.Domicilio.CodigoEstado;
            this.Comprador.CodigoPostal = comprobante.Receptor.Domicilio.CodigoPostal;

            this.Proveedor = new EntidadInfo();
            this.Proveedor.RazonSocial = comprobante.Emisor.Nombre;
            this.Proveedor.RFC = comprobante.Emisor.RFC;
            this.Proveedor.EAN = comprobante.GLNSeller;
            this.Proveedor.Calle = comprobante.Emisor.Domicilio.Calle;
            this.Proveedor.NumExt = comprobante.Emisor.Domicilio.NumeroExterior;
            this.Proveedor.Colonia = comprobante.Emisor.Domicilio.Colonia;
            this.Proveedor.Localidad = comprobante.Emisor.Domicilio.Localidad;
            this.Proveedor.Estado = comprobante.Emisor.Domicilio.CodigoEstado;
            this.Proveedor.CodigoPostal = comprobante.Emisor.Domicilio.CodigoPostal;

            // Replaces the constructor's "MXN" default with the invoice currency code.
            this.TipoMoneda = comprobante.Divisa.Code;
            this.DiasVencimientoDoc = comprobante.DiasCredito;
            this.NombreLugarEntrega = comprobante.NombreLugarEntrega;
            this.GLNTienda = comprobante.GLNStore;
            this.CalleEntrega = comprobante.DomicilioEntrega.Calle;
            this.NumExtEntrega = comprobante.DomicilioEntrega.NumeroExterior;
            this.ColoniaEntrega = comprobante.DomicilioEntrega.Colonia;
            this.CiudadEntrega = comprobante.DomicilioEntrega.Localidad;
            this.EntidadEntrega = comprobante.DomicilioEntrega.CodigoEstado;
            this.CodigoPotalEntrega = comprobante.DomicilioEntrega.CodigoPostal;

            // Clearing first means a repeated LoadInfo replaces the line items instead of
            // appending duplicates.
            this.Productos.Productos.Clear();
            foreach (ComprobanteFiscalDetail cd in comprobante.Details)
            {
                ProductoInfo p = new ProductoInfo();
                p.CodigoUPC = cd.GTIN;
                p.Descripcion = cd.Descripcion;
                p.EmpaquetadoCantidad = cd.Cantidad;
                // Cantidad feeds the packaged quantity (QTY 47) and FactorUnidad feeds the unit
                // quantity (QTY 59).
                p.UnidadesCantidad = cd.FactorUnidad;
                // Line amount is the detail's Importe, which already includes the quantity.
                p.Importe = cd.Importe;
                p.ValorUnitario = cd.ValorUnitario;
                // Only traslados with Impuesto "002" count. Their Importe values are summed, and
                // the first one's TasaOCuota is scaled by 100, so 0.16 becomes 16.00 in the TAX
                // segment.
                var ts = cd.Impuestos.Traslados.Where(r => r.Impuesto == "002");
                if (ts != null && ts.Count() > 0)
                {
                    p.ImporteIVA = ts.Sum(x => x.Importe);
                    p.PorcentajeIVA = ts.First().TasaOCuota * 100;
                }
                this.Productos.Productos.Add(p);
            }
            this.Total = comprobante.Total;
            this.SubTotal = comprobante.SubTotal;
            // The same filter at document level. If nothing matches, ImporteIVA and TasaIVA keep
            // their previous values: 0 on a new object, or whatever an earlier LoadInfo set.
            var t = comprobante.Impuestos.Traslados.Where(r => r.Impuesto == "002");
            if (t.Count() > 0)
            {
                this.ImporteIVA = t.Sum(r => r.Importe);
                this.TasaIVA = t.First().TasaOCuota * 100;
            }
        }

    }
}

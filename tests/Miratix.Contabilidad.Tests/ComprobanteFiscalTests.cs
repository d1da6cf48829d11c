/*
 * Tests how a CFDI 3.3 invoice becomes XML, how its cadena original comes out of the XSLT embedded
 * in the business assembly, how the digital seal is made, how payroll deduction totals are split,
 * and how addendas are read back. Factura builds one fixed invoice, and several tests check exact
 * strings against it. Two nested subclasses reach protected members. Servicio exposes service
 * steps that run without a database, and Comprobante fills header fields that have protected
 * setters. CadenaOriginal is internal so other test code can seal a comprobante with the same
 * stylesheet.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Miratix.Business.Contabilidad;
using Miratix.Business.Contabilidad.ComprobanteFiscal;
using Miratix.Business.Contabilidad.Nomina;
using Miratix.Kernel.Business;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// XML del CFDI 3.3, cadena original con la hoja XSLT incluida en el ensamblado y sello digital.
    /// </summary>
    public class ComprobanteFiscalTests
    {
        /// <summary>
        /// Expone los pasos protegidos del servicio que no usan la base.
        /// </summary>
        private class Servicio : ComprobanteFiscalService
        {
            /// <summary>
            /// Passes an empty Guid and two nulls to the base constructor, so these tests only call
            /// steps that never touch the database.
            /// </summary>
            public Servicio() : base(Guid.Empty, null, null) { }

            /// <summary>
            /// The static constructor runs before the first Servicio is constructed, so the data
            /// source is registered before the base constructor runs.
            /// </summary>
            static Servicio()
            {
                // Los comandos del servicio sólo toman el proveedor del origen predeterminado (no se conecta);
                // es el mismo origen que registra el host, para que no importe quién lo registra primero.
                Miratix.Data.DataServices.AddDataSource("Miratix", MiratixHost.ConnectionString(), "Sql");
            }

            /// <summary>
            /// Forwards to the protected GenerarSelloDigital. The tests below check that it returns
            /// a Base64 RSA SHA-256 PKCS#1 signature of the UTF-8 cadena, and that it throws
            /// BusinessException on a wrong password.
            /// </summary>
            public string Sellar(string cadena, byte[] llave, string password)
            {
                return GenerarSelloDigital(cadena, llave, password);
            }

            /// <summary>
            /// Builds a fresh namespace manager over the addenda's own document name table, so the
            /// converter can resolve prefixes in that document.
            /// </summary>
            public AdendaConverter Conversor(XmlElement addenda)
            {
                return GetAdendaConverter(addenda, new XmlNamespaceManager(addenda.OwnerDocument.NameTable));
            }
        }

        /// <summary>
        /// Comprobante con el encabezado que el servicio llena al generar (setters protegidos).
        /// </summary>
        private class Comprobante : ComprobanteFiscalInfo
        {
            /// <summary>
            /// Version is fixed at 3.3, so the cadena original starts with "||3.3|".
            /// </summary>
            public Comprobante(string serie, long folio, DateTimeOffset fecha, string numeroCertificado, string certificado, string sello)
            {
                Version = 3.3M;
                Serie = serie;
                Folio = folio;
                Fecha = fecha;
                NumeroCertificado = numeroCertificado;
                Certificado = certificado;
                Sello = sello;
            }
        }

        internal static DivisaInfo Pesos()
        {
            return new DivisaInfo { Code = "MXN", Nombre = "Peso mexicano", Decimales = 2 };
        }

        /// <summary>
        /// Every value is fixed, including the UTC date, so the expected cadena can be written out
        /// literally.
        /// </summary>
        internal static ComprobanteFiscalInfo Factura()
        {
            DivisaInfo mxn = Pesos();
            var cfdi = new Comprobante("A", 15, new DateTimeOffset(2019, 3, 5, 14, 7, 9, TimeSpan.Zero), "30001000000300023708", "CERTIFICADO", "SELLO");
            cfdi.Divisa = mxn;
            cfdi.FormaPago = "01";
            cfdi.TipoComprobante = "I";
            cfdi.MetodoPago = "PUE";
            cfdi.LugarExpedicion = "64000";
            cfdi.Emisor.RFC = "AAA010101AAA";
            cfdi.Emisor.Nombre = "Empresa Emisora";
            cfdi.Emisor.RegimenFiscal = "601";
            cfdi.Receptor.RFC = "XAXX010101000";
            cfdi.Receptor.Nombre = "Publico en General";
            cfdi.Receptor.UsoCFDI = "G03";

            var concepto = new ComprobanteFiscalDetail(mxn);
            concepto.ClaveSAT = "01010101";
            concepto.Codigo = "ART-1";
            concepto.Cantidad = 2;
            concepto.ClaveUnidadMedida = "H87";
            concepto.UnidadMedida = "Pieza";
            // The double space is deliberate; the cadena original must collapse it to one space.
            concepto.Descripcion = "Articulo  de prueba";
            // With 250.005 × 2, the rounding shows up both in the unit value and in the importe.
            concepto.ValorUnitario = 250.005M;
            // Base is set by hand to 500.01, the rounded importe. Importe is derived from Base ×
            // TasaOCuota: 500.01 × 0.16 = 80.0016, which becomes 80.00.
            var iva = new TrasladoConceptoInfo(mxn, concepto) { Base = 500.01M, Impuesto = "002", TipoFactor = TipoFactor.TASA, TasaOCuota = 0.16M };
            concepto.Impuestos.Traslados.Add(iva);
            cfdi.Details.Add(concepto);
            // The invoice-level traslado copies the concept's Importe, so the summary tax equals
            // the concept tax.
            cfdi.Impuestos.Traslados.Add(new TrasladoInfo { Impuesto = "002", TipoFactor = TipoFactor.TASA, TasaOCuota = 0.16M, Importe = iva.Importe });
            return cfdi;
        }

        /// <summary>
        /// Loads the stylesheet from the manifest resource on every call and runs it over a
        /// navigator of the document. Trim drops surrounding whitespace, so the result starts and
        /// ends with "||".
        /// </summary>
        internal static string CadenaOriginal(XmlDocument cfdi)
        {
            var xslt = new XslCompiledTransform();
            using (Stream s = typeof(ComprobanteFiscalService).Assembly.GetManifestResourceStream("Miratix.Business.Contabilidad.Properties.cadenaoriginal_3_3.xslt"))
                xslt.Load(XmlReader.Create(s));
            var buffer = new StringBuilder();
            xslt.Transform(cfdi.CreateNavigator(), null, new StringWriter(buffer));
            return buffer.ToString().Trim();
        }

        [Fact]
        public void CadenaOriginal_ValoresDelComprobanteEnOrdenSinSelloNiCertificado()
        {
            ComprobanteFiscalInfo cfdi = Factura();

            // The total is 500.01 + 80.00 = 580.01. The unit value 250.005 is printed as 250.01.
            // The certificate and seal values do not appear in the cadena.
            string cadena = CadenaOriginal(cfdi.GetAsXmlDocument());

            // Importe 2 x 250.005 = 500.01 (redondeo lejos de cero); IVA 500.01 x 0.16 = 80.0016 -> 80.00;
            // los espacios repetidos de la descripción se normalizan.
            Assert.Equal("||3.3|A|15|" + cfdi.Fecha.ToString("yyyy-MM-dd") + "T" + cfdi.Fecha.ToString("HH:mm:ss") +
                "|01|30001000000300023708|500.01|MXN|580.01|I|PUE|64000" +
                "|AAA010101AAA|Empresa Emisora|601|XAXX010101000|Publico en General|G03" +
                "|01010101|ART-1|2.000000|H87|Pieza|Articulo de prueba|250.01|500.01" +
                "|500.01|002|Tasa|0.160000|80.00" +
                "|80.00|002|Tasa|0.160000|80.00||", cadena);
        }

        [Fact]
        public void CadenaOriginal_DejaFueraLaAddenda()
        {
            ComprobanteFiscalInfo cfdi = Factura();
            string sinAddenda = CadenaOriginal(cfdi.GetAsXmlDocument());
            // The addenda is attached only after the first cadena is taken, so the same invoice is
            // compared with and without it.
            cfdi.Addenda = CasaLey();

            XmlDocument xml = cfdi.GetAsXmlDocument();

            // Proves the addenda really is in the XML, so equal cadenas mean the stylesheet
            // skipped it.
            Assert.NotNull(xml.DocumentElement["cfdi:Addenda"]);
            Assert.Equal(sinAddenda, CadenaOriginal(xml));
        }

        [Fact]
        public void Impuesto_FactorDesconocidoNoTieneImporte()
        {
            var concepto = new ComprobanteFiscalDetail(Pesos()) { Cantidad = 1, ValorUnitario = 10 };
            // "Tasa " with a trailing space does not match TipoFactor.TASA, so reading Importe
            // must throw rather than compute a value.
            var traslado = new TrasladoConceptoInfo(Pesos(), concepto) { Base = 10, Impuesto = "002", TipoFactor = "Tasa " };

            Assert.Throws<BusinessException>(() => traslado.Importe);
        }

        [Fact]
        public void SelloDigital_FirmaRsaSha256DeLaCadenaOriginal()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                // Exports the key as encrypted PKCS#8 (AES-256-CBC, SHA-256, 1000 iterations), the
                // form of a .key file the service receives.
                byte[] llave = rsa.ExportEncryptedPkcs8PrivateKey("12345678a",
                    new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000));
                // The non-ASCII letters make the check depend on the cadena being signed as UTF-8.
                string cadena = "||3.3|A|15|Ñandú||";

                string sello = new Servicio().Sellar(cadena, llave, "12345678a");

                // Verifies with the same RSA object, whose public half matches the exported
                // private key.
                Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(cadena), Convert.FromBase64String(sello), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }

        [Fact]
        public void SelloDigital_ContrasenaIncorrectaSeRechaza()
        {
            using (RSA rsa = RSA.Create(2048))
            {
                byte[] llave = rsa.ExportEncryptedPkcs8PrivateKey("12345678a",
                    new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000));

                // Decryption with "otra" fails, and the service wraps that failure in a
                // BusinessException whose inner message names the password.
                var ex = Assert.Throws<BusinessException>(() => new Servicio().Sellar("||cadena||", llave, "otra"));
                Assert.Contains("password", ex.InnerException.Message);
            }
        }

        [Fact]
        public void Nomina_TotalesDeDeduccionesSeparanElIsrRetenido()
        {
            ComprobanteFiscalInfo cfdi = Factura();
            // Type N turns the invoice into a payroll comprobante, which adds the nomina12
            // complement to the XML.
            cfdi.TipoComprobante = "N";
            cfdi.Nomina = new NominaInfo { TipoNomina = "O", NumDiasPagados = 15 };
            cfdi.Nomina.Receptor.TipoContrato = "09";
            cfdi.Nomina.Percepciones = new PercepcionCollection();
            // One perception with 900 taxed and 100 exempt gives a TotalPercepciones of 1000.00.
            cfdi.Nomina.Percepciones.Percepciones.Add(new PercepcionInfo { TipoPercepcion = "001", Clave = "P001", Concepto = "Sueldo", ImporteGravado = 900, ImporteExento = 100 });
            cfdi.Nomina.Deducciones = new DeduccionCollection();
            // Deduction type 002 (ISR, 120) counts as a retained tax. Type 001 (IMSS, 30) counts
            // as another deduction, so 120 + 30 = 150.00 in total.
            cfdi.Nomina.Deducciones.Deducciones.Add(new DeduccionInfo { TipoDeduccion = "002", Clave = "D002", Concepto = "ISR", Importe = 120 });
            cfdi.Nomina.Deducciones.Deducciones.Add(new DeduccionInfo { TipoDeduccion = "001", Clave = "D001", Concepto = "IMSS", Importe = 30 });

            XmlDocument xml = cfdi.GetAsXmlDocument();
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
            var nomina = (XmlElement)xml.SelectSingleNode("//nomina12:Nomina", ns);
            var deducciones = (XmlElement)xml.SelectSingleNode("//nomina12:Deducciones", ns);

            Assert.Equal("1.2", nomina.GetAttribute("Version"));
            Assert.Equal("1000.00", nomina.GetAttribute("TotalPercepciones"));
            Assert.Equal("150.00", nomina.GetAttribute("TotalDeducciones"));
            Assert.Equal("120.00", deducciones.GetAttribute("TotalImpuestosRetenidos"));
            Assert.Equal("30.00", deducciones.GetAttribute("TotalOtrasDeducciones"));
            // Sin registro patronal (contrato 09) el receptor no lleva datos de seguridad social.
            Assert.False(((XmlElement)xml.SelectSingleNode("//nomina12:Receptor", ns)).HasAttribute("NumSeguridadSocial"));
            // En nómina las deducciones son el descuento del comprobante.
            Assert.Equal(150M, cfdi.Descuentos);
        }

        /// <summary>
        /// The Casa Ley addenda is shared by the addenda-exclusion test and the read-back test.
        /// </summary>
        internal static Miratix.Business.Contabilidad.CasaLey.AddendaCasaLeyInfo CasaLey()
        {
            var casaLey = new Miratix.Business.Contabilidad.CasaLey.AddendaCasaLeyInfo();
            casaLey.Correo = "facturas@proveedor.mx";
            casaLey.Version = 1.0M;
            casaLey.Proveedor = "12345";
            casaLey.GLN_Tienda = "T01";
            casaLey.OrdenCompra = "OC-9";
            casaLey.Fecha = new DateTime(2019, 3, 5);
            casaLey.GLN_Comprador = "SAP1";
            casaLey.IdDocumento = "R-1";
            casaLey.Descuento = 0;
            return casaLey;
        }

        [Fact]
        public void Addenda_SeLeeConElConversorDeSuPrimerElemento()
        {
            var casaLey = CasaLey();
            var xml = new XmlDocument();
            xml.LoadXml("<cfdi:Comprobante xmlns:cfdi='http://www.sat.gob.mx/cfd/3'><cfdi:Addenda /></cfdi:Comprobante>");
            var addenda = (XmlElement)xml.DocumentElement.FirstChild;
            // Writes the Casa Ley elements into the empty cfdi:Addenda element.
            casaLey.CreateAdenda(xml, addenda, "http://www.sat.gob.mx/cfd/3");
            // Reparsing from OuterXml makes the converter read serialized text, as it would from a
            // stored comprobante.
            xml.LoadXml(xml.OuterXml);
            // Fetched again because the old reference belongs to the content that LoadXml
            // replaced.
            addenda = (XmlElement)xml.DocumentElement.FirstChild;

            // The converter is chosen from the addenda's first element, and CreateInstance returns
            // the matching addenda type.
            AdendaConverter conversor = new Servicio().Conversor(addenda);
            Addenda leida = conversor.CreateInstance();
            conversor.CargarAdenda(leida, addenda, new XmlNamespaceManager(xml.NameTable));

            var resultado = Assert.IsType<Miratix.Business.Contabilidad.CasaLey.AddendaCasaLeyInfo>(leida);
            // "OC-9" comes back left-padded with zeros to ten characters.
            Assert.Equal("000000OC-9", resultado.OrdenCompra);
            Assert.Equal(new DateTime(2019, 3, 5), resultado.Fecha);
            Assert.Equal("facturas@proveedor.mx", resultado.Correo);
        }

        /// <summary>
        /// Wraps each space-separated name around the same value, for example ("A B", "1") gives
        /// "&lt;A&gt;1&lt;/A&gt;&lt;B&gt;1&lt;/B&gt;".
        /// </summary>
        private static string Hijos(string nombres, string valor)
        {
            return string.Concat(nombres.Split(' ').Select(n => "<" + n + ">" + valor + "</" + n + ">"));
        }

        /// <summary>Cada artículo de la addenda Dalvolio se lee de los hijos de su elemento Articulos.</summary>
        [Fact]
        public void AddendaDalvolio_LeeSusArticulos()
        {
            var xml = new XmlDocument();
            // Every numeric field of the remision and the order is 1, the dates are fixed, and
            // Articulos holds a single article with Codigo 7501 and quantities and prices of 2.
            xml.LoadXml("<Addenda><DSCargaRemisionProv><Remision>" + Hijos("Proveedor Remision Consecutivo Tienda TipoMoneda TipoBulto EntregaMercancia " +
                "CantidadBultos Subtotal Descuentos IEPS IVA OtrosImpuestos Total CantidadPedidos Cita FolioNotaEntrada", "1") +
                Hijos("FechaRemision FechaEntregaMercancia", "2024-03-05") + Hijos("CumpleReqFiscales", "true") + "</Remision><Pedidos>" +
                Hijos("FolioPedido Tienda PedidoEmitidoProveedor", "1") + "</Pedidos><Articulos>" + Hijos("Codigo", "7501") +
                Hijos("Cantidad ValorUnitario CostoNeto PorcentajeIEPS PorcentajeIVA", "2") + "</Articulos></DSCargaRemisionProv></Addenda>");
            var leida = new Miratix.Business.Contabilidad.Dalvolio.AddendaDalvolioInfo();

            // Uses the Dalvolio converter directly on the Addenda root instead of choosing one
            // from the first element.
            new AddendaDalvolioConverter().CargarAdenda(leida, xml.DocumentElement, new XmlNamespaceManager(xml.NameTable));

            // A single article must be read, with Codigo mapped to EAN.
            var producto = Assert.Single(leida.Productos.Productos);
            Assert.Equal("7501", producto.EAN);
            Assert.Equal(2m, producto.Cantidad);
        }
    }
}

// Sustituye al PAC y al SAT: timbra, cancela y guarda el estado de cada UUID (lo que contesta la consulta del SAT).
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Timbrado
{
    /// <summary>
    /// Error con la clave y el mensaje que el PAC o el SAT contestan.
    /// </summary>
    internal sealed class Rechazo : Exception
    {
        public string Codigo { get; }
        public Rechazo(string codigo, string mensaje) : base(mensaje) { Codigo = codigo; }
    }

    /// <summary>
    /// Un CFDI timbrado por el sustituto y su estado ante el SAT.
    /// </summary>
    internal sealed class Timbre
    {
        public string UUID { get; set; }
        public string Emisor { get; set; }
        public string Receptor { get; set; }
        public decimal Total { get; set; }
        public string Tipo { get; set; }
        public string Sello { get; set; }
        public string[] Relacionados { get; set; }
        public string Estado { get; set; } = "Vigente";
        public string EstatusCancelacion { get; set; } = string.Empty;
    }

    internal sealed class Registro
    {
        public static readonly XNamespace Cfdi = "http://www.sat.gob.mx/cfd/3";
        public static readonly XNamespace Tfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly Regex FormatoRfc = new Regex("^[A-ZÑ&]{3,4}[0-9]{6}[A-Z0-9]{3}$");

        private readonly object candado = new object();
        private readonly Dictionary<string, Timbre> timbres = new Dictionary<string, Timbre>(StringComparer.OrdinalIgnoreCase);
        private readonly string archivo;
        private readonly byte[] secreto;
        private readonly string rfcProveedor;
        private readonly decimal montoConAceptacion;

        public string Datos { get; }
        /// <summary>Certificado propio: sirve el https de la consulta del SAT y firma el SelloSAT.</summary>
        public X509Certificate2 Certificado { get; }
        public string NoCertificado { get; }

        public Registro(string datos, string rfcProveedor, decimal montoConAceptacion)
        {
            Datos = datos;
            this.rfcProveedor = rfcProveedor;
            this.montoConAceptacion = montoConAceptacion;
            Directory.CreateDirectory(datos);
            Certificado = CargarCertificado(Path.Combine(datos, "certificado.pfx"));
            NoCertificado = NumeroCertificado(Certificado);
            Confiar(Certificado);

            string clave = Path.Combine(datos, "secreto.bin");
            if (!File.Exists(clave))
                File.WriteAllBytes(clave, RandomNumberGenerator.GetBytes(32));
            secreto = File.ReadAllBytes(clave);

            archivo = Path.Combine(datos, "timbres.jsonl");
            if (File.Exists(archivo))
                foreach (string linea in File.ReadAllLines(archivo).Where(l => l.Length > 0))
                {
                    Timbre t = JsonSerializer.Deserialize<Timbre>(linea);
                    timbres[t.UUID] = t;
                }
        }

        private static X509Certificate2 CargarCertificado(string ruta)
        {
            if (!File.Exists(ruta))
            {
                using (RSA rsa = RSA.Create(2048))
                {
                    // Número de serie como los del SAT: 20 dígitos en ASCII. Va también en el nombre, para que cada instancia
                    // tenga el suyo entre las raíces de confianza y la cadena no tome el certificado de otra.
                    string serie = "30001000000500" + RandomNumberGenerator.GetInt32(100000, 999999);
                    var solicitud = new CertificateRequest("CN=127.0.0.1, O=Sustituto del SAT (Miratix), SERIALNUMBER=" + serie, rsa,
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var nombres = new SubjectAlternativeNameBuilder();
                    nombres.AddIpAddress(System.Net.IPAddress.Loopback);
                    nombres.AddDnsName("localhost");
                    solicitud.CertificateExtensions.Add(nombres.Build());
                    solicitud.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                    using (X509Certificate2 cert = solicitud.Create(solicitud.SubjectName, X509SignatureGenerator.CreateForRSA(rsa, RSASignaturePadding.Pkcs1),
                        DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10), Encoding.ASCII.GetBytes(serie)))
                    using (X509Certificate2 conLlave = cert.CopyWithPrivateKey(rsa))
                        File.WriteAllBytes(ruta, conLlave.Export(X509ContentType.Pfx));
                }
            }
            return X509CertificateLoader.LoadPkcs12FromFile(ruta, null, X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// El cliente de la consulta del SAT valida el certificado del servidor: el propio se agrega a las raíces de
        /// confianza del usuario (sólo .NET las lee; en Linux viven en ~/.dotnet/corefx/cryptography/x509stores/root).
        /// </summary>
        private static void Confiar(X509Certificate2 certificado)
        {
            using (var raices = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
            {
                raices.Open(OpenFlags.ReadWrite);
                if (raices.Certificates.Find(X509FindType.FindByThumbprint, certificado.Thumbprint, false).Count == 0)
                    raices.Add(X509CertificateLoader.LoadCertificate(certificado.RawData));
            }
        }

        /// <summary>Número de certificado como lo escribe el CFDI: el número de serie leído como texto ASCII.</summary>
        public static string NumeroCertificado(X509Certificate2 cert)
        {
            return Encoding.ASCII.GetString(Convert.FromHexString(cert.SerialNumber));
        }

        // ------------------------------------------------------------ sesión

        /// <summary>Token de sesión sin estado: el usuario y su firma HMAC con el secreto del sustituto (base64url, va en URL).</summary>
        public string Token(string usuario)
        {
            string u = Base64Url.EncodeToString(Encoding.UTF8.GetBytes(usuario));
            return u + "." + Base64Url.EncodeToString(HMACSHA256.HashData(secreto, Encoding.UTF8.GetBytes(u)));
        }

        public bool TokenValido(string token)
        {
            int punto = (token ?? string.Empty).IndexOf('.');
            try { return punto > 0 && Token(Encoding.UTF8.GetString(Base64Url.DecodeFromChars(token.AsSpan(0, punto)))) == token; }
            catch (FormatException) { return false; }
        }

        public static bool RfcValido(string rfc)
        {
            return FormatoRfc.IsMatch(rfc ?? string.Empty);
        }

        // ------------------------------------------------------------ timbrado

        /// <summary>
        /// Cadena original del CFDI 3.3 como la arma la hoja del proyecto (Properties/cadenaoriginal_3_3.xslt): los
        /// valores de los atributos en orden de documento, sin Sello ni Certificado del comprobante, sin
        /// xsi:schemaLocation, sin Addenda ni timbre.
        /// </summary>
        public static string CadenaOriginal(XElement comprobante)
        {
            var cadena = new StringBuilder("|");
            void Nodo(XElement e)
            {
                if (e.Name == Cfdi + "Addenda" || e.Name == Tfd + "TimbreFiscalDigital")
                    return;
                foreach (XAttribute a in e.Attributes())
                {
                    if (a.IsNamespaceDeclaration || a.Name == Xsi + "schemaLocation")
                        continue;
                    if (e == comprobante && (a.Name.LocalName == "Sello" || a.Name.LocalName == "Certificado"))
                        continue;
                    cadena.Append('|').Append(Regex.Replace(a.Value, "[ \t\r\n]+", " ").Trim(' '));
                }
                foreach (XElement hijo in e.Elements())
                    Nodo(hijo);
            }
            Nodo(comprobante);
            return cadena.Append("||").ToString();
        }

        /// <summary>
        /// Valida el CFDI (estructura, certificado, sello, fecha, timbre previo) y devuelve su TimbreFiscalDigital 1.1.
        /// </summary>
        public XElement Timbrar(string xml)
        {
            XElement c;
            try { c = XElement.Parse(xml); }
            catch (XmlException) { throw new Rechazo("301", "XML mal formado"); }
            if (c.Name != Cfdi + "Comprobante" || (string)c.Attribute("Version") != "3.3")
                throw new Rechazo("301", "XML mal formado: no es un CFDI 3.3");
            if (c.Descendants(Tfd + "TimbreFiscalDigital").Any())
                throw new Rechazo("307", "El CFDI contiene un timbre previo");

            string sello = (string)c.Attribute("Sello") ?? string.Empty;
            X509Certificate2 cert;
            try { cert = X509CertificateLoader.LoadCertificate(Convert.FromBase64String((string)c.Attribute("Certificado") ?? string.Empty)); }
            catch (Exception) { throw new Rechazo("308", "Certificado no válido"); }
            if (NumeroCertificado(cert) != (string)c.Attribute("NoCertificado"))
                throw new Rechazo("308", "El número de certificado no corresponde al certificado del comprobante");
            bool selloValido;
            try
            {
                using (RSA publica = cert.GetRSAPublicKey())
                    selloValido = publica.VerifyData(Encoding.UTF8.GetBytes(CadenaOriginal(c)), Convert.FromBase64String(sello),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (FormatException) { selloValido = false; }
            if (!selloValido)
                throw new Rechazo("302", "Sello mal formado o inválido");
            if (!DateTime.TryParse((string)c.Attribute("Fecha"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fecha)
                || DateTime.Now - fecha > TimeSpan.FromHours(72))
                throw new Rechazo("401", "Fecha y hora de generación fuera de rango");

            lock (candado)
            {
                if (timbres.Values.Any(t => t.Sello == sello))
                    throw new Rechazo("307", "El CFDI contiene un timbre previo");

                string uuid = Guid.NewGuid().ToString().ToUpperInvariant();
                string fechaTimbrado = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                string cadena = "||1.1|" + uuid + "|" + fechaTimbrado + "|" + rfcProveedor + "|" + sello + "|" + NoCertificado + "||";
                string selloSat;
                using (RSA llave = Certificado.GetRSAPrivateKey())
                    selloSat = Convert.ToBase64String(llave.SignData(Encoding.UTF8.GetBytes(cadena), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

                Guardar(new Timbre
                {
                    UUID = uuid,
                    Emisor = (string)c.Element(Cfdi + "Emisor")?.Attribute("Rfc") ?? string.Empty,
                    Receptor = (string)c.Element(Cfdi + "Receptor")?.Attribute("Rfc") ?? string.Empty,
                    Total = decimal.Parse((string)c.Attribute("Total") ?? "0", CultureInfo.InvariantCulture),
                    Tipo = (string)c.Attribute("TipoDeComprobante") ?? string.Empty,
                    Sello = sello,
                    Relacionados = c.Elements(Cfdi + "CfdiRelacionados").Elements(Cfdi + "CfdiRelacionado")
                        .Select(r => (string)r.Attribute("UUID")).ToArray()
                });
                return new XElement(Tfd + "TimbreFiscalDigital",
                    new XAttribute(XNamespace.Xmlns + "tfd", Tfd),
                    new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                    new XAttribute(Xsi + "schemaLocation", "http://www.sat.gob.mx/TimbreFiscalDigital http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd"),
                    new XAttribute("Version", "1.1"),
                    new XAttribute("UUID", uuid),
                    new XAttribute("FechaTimbrado", fechaTimbrado),
                    new XAttribute("RfcProvCertif", rfcProveedor),
                    new XAttribute("SelloCFD", sello),
                    new XAttribute("NoCertificadoSAT", NoCertificado),
                    new XAttribute("SelloSAT", selloSat));
            }
        }

        private void Guardar(Timbre t)
        {
            timbres[t.UUID] = t;
            File.AppendAllText(archivo, JsonSerializer.Serialize(t) + "\n");
        }

        // ------------------------------------------------------------ consulta y cancelación

        /// <summary>
        /// Reglas de cancelación del SAT, simplificadas: no se cancela si otro CFDI vigente lo relaciona; sin aceptación
        /// del receptor si no es de ingreso, si el receptor es público en general o extranjero, o si el total no pasa de
        /// MontoConAceptacion; los demás piden aceptación.
        /// </summary>
        public string EsCancelable(Timbre t)
        {
            lock (candado)
                if (timbres.Values.Any(o => o.Estado == "Vigente" && o.Relacionados.Contains(t.UUID, StringComparer.OrdinalIgnoreCase)))
                    return "No cancelable";
            if (t.Tipo != "I" || t.Receptor == "XAXX010101000" || t.Receptor == "XEXX010101000" || t.Total <= montoConAceptacion)
                return "Cancelable sin aceptación";
            return "Cancelable con aceptación";
        }

        /// <summary>
        /// Consulta por expresión impresa (la del código QR: id, re, rr, tt, fe). Sin coincidencia exacta, no encontrado.
        /// </summary>
        public Timbre Consultar(string expresion, out string codigo)
        {
            var valores = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string par in (expresion ?? string.Empty).Split('?').Last().Split('&'))
            {
                int igual = par.IndexOf('=');
                if (igual > 0)
                    valores[par.Substring(0, igual)] = Uri.UnescapeDataString(par.Substring(igual + 1));
            }
            if (!valores.ContainsKey("id") || !valores.ContainsKey("re") || !valores.ContainsKey("rr") || !valores.ContainsKey("tt"))
            {
                codigo = "N - 601: La expresión impresa proporcionada no es válida.";
                return null;
            }
            lock (candado)
            {
                codigo = "N - 602: Comprobante no encontrado.";
                if (!timbres.TryGetValue(valores["id"], out Timbre t) || t.Emisor != valores["re"] || t.Receptor != valores["rr"]
                    || !decimal.TryParse(valores["tt"], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal total) || total != t.Total
                    || (valores.TryGetValue("fe", out string fe) && !t.Sello.EndsWith(fe, StringComparison.Ordinal)))
                    return null;
                codigo = "S - Comprobante obtenido satisfactoriamente.";
                return t;
            }
        }

        /// <summary>
        /// Valida el CSD (certificado, llave privada y su contraseña) con el que se firma una solicitud.
        /// </summary>
        public static void ValidarCsd(byte[] certificado, byte[] llave, string password)
        {
            X509Certificate2 cert;
            try { cert = X509CertificateLoader.LoadCertificate(certificado); }
            catch (Exception) { throw new Rechazo("305", "Certificado inválido"); }
            try
            {
                using (RSA privada = RSA.Create())
                using (RSA publica = cert.GetRSAPublicKey())
                {
                    privada.ImportEncryptedPkcs8PrivateKey(password ?? string.Empty, llave, out _);
                    if (!privada.ExportParameters(false).Modulus.SequenceEqual(publica.ExportParameters(false).Modulus))
                        throw new CryptographicException();
                }
            }
            catch (CryptographicException) { throw new Rechazo("310", "CSD inválido: la llave privada no corresponde al certificado o su contraseña no es correcta"); }
        }

        /// <summary>
        /// Solicitud de cancelación del emisor. Devuelve el acuse del SAT con el estatus de cada folio: 201 solicitud
        /// recibida (cancelado, o en proceso si pide aceptación), 202 previamente cancelado, 203 no corresponde al
        /// emisor, 204 no aplicable a cancelación, 205 no existe.
        /// </summary>
        public string Cancelar(string rfcEmisor, IEnumerable<string> uuids)
        {
            var acuse = new XElement("Acuse",
                new XAttribute("Fecha", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                new XAttribute("RfcEmisor", rfcEmisor ?? string.Empty));
            lock (candado)
                foreach (string uuid in uuids)
                {
                    string estatus;
                    if (!timbres.TryGetValue(uuid, out Timbre t)) estatus = "205";
                    else if (t.Emisor != rfcEmisor) estatus = "203";
                    else if (t.Estado == "Cancelado") estatus = "202";
                    else
                    {
                        string cancelable = EsCancelable(t);
                        if (cancelable == "No cancelable") estatus = "204";
                        else
                        {
                            estatus = "201";
                            if (cancelable == "Cancelable con aceptación")
                                t.EstatusCancelacion = "En proceso";
                            else
                            {
                                t.Estado = "Cancelado";
                                t.EstatusCancelacion = "Cancelado sin aceptación";
                            }
                            Guardar(t);
                        }
                    }
                    acuse.Add(new XElement("Folios", new XElement("UUID", uuid), new XElement("EstatusUUID", estatus)));
                }
            return acuse.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>Solicitudes de cancelación en proceso que esperan respuesta del receptor.</summary>
        public string[] Pendientes(string rfcReceptor)
        {
            lock (candado)
                return timbres.Values.Where(t => t.Receptor == rfcReceptor && t.EstatusCancelacion == "En proceso").Select(t => t.UUID).ToArray();
        }

        /// <summary>
        /// Respuesta del receptor a las solicitudes: 1000 recibida (se cancela si acepta), 1001 no hay solicitud en espera.
        /// </summary>
        public XElement Responder(string rfcReceptor, IEnumerable<string> uuids, bool aceptacion)
        {
            var acuse = new XElement("AcuseAceptacionRechazo",
                new XAttribute("Fecha", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)),
                new XAttribute("RfcReceptor", rfcReceptor ?? string.Empty));
            lock (candado)
                foreach (string uuid in uuids)
                {
                    string estatus = "1001";
                    if (timbres.TryGetValue(uuid, out Timbre t) && t.Receptor == rfcReceptor && t.EstatusCancelacion == "En proceso")
                    {
                        estatus = "1000";
                        t.Estado = aceptacion ? "Cancelado" : "Vigente";
                        t.EstatusCancelacion = aceptacion ? "Cancelado con aceptación" : "Solicitud rechazada";
                        Guardar(t);
                    }
                    acuse.Add(new XElement("Folios", new XElement("UUID", uuid), new XElement("EstatusUUID", estatus),
                        new XElement("Respuesta", aceptacion ? "Aceptacion" : "Rechazo")));
                }
            return acuse;
        }
    }
}

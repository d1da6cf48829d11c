using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using Miratix.Business.Contabilidad;
using Miratix.Business.Contabilidad.ComprobanteFiscal;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Lo que el timbrado pide en la base, dado de alta por la API como lo haría un usuario y una vez por corrida: un CSD de
    /// prueba (RSA autofirmado, número de serie de 20 dígitos en ASCII, llave PKCS#8 cifrada), su serie (la divisa MXN la
    /// trae la semilla), un formato de impresión y la empresa 1 con su contribuyente emisor y el PAC pedido (los PAC
    /// de Accounting.sql son el sustituto stubs/Timbrado, que .ci/run levanta).
    /// </summary>
    internal sealed class CfdiEntorno
    {
        public const string RfcEmisor = "EPR010101AB1";
        public const string Password = "12345678a";
        private static readonly object Candado = new object();
        private static CfdiEntorno actual;

        private readonly RSA llave = RSA.Create(2048);
        private readonly X509Certificate2 certificado;
        private readonly string noCertificado;
        private readonly int formato;
        public string Serie { get; }
        public int IdSerie { get; }
        public int IdEmpresaContribuyente { get; private set; }

        /// <summary>La cola se revisa cada 2 s en las pruebas (Program.cs lo lee antes de construir el host).</summary>
        [ModuleInitializer]
        internal static void IntervaloDeLaCola()
        {
            if (Environment.GetEnvironmentVariable("Cola__IntervaloSegundos") == null)
                Environment.SetEnvironmentVariable("Cola__IntervaloSegundos", "2");
        }

        public static CfdiEntorno Preparar(HttpClient c, string pac = "DIGIBOX")
        {
            lock (Candado)
            {
                actual = actual ?? new CfdiEntorno(c);
                actual.Empresa(c, pac);
                return actual;
            }
        }

        private CfdiEntorno(HttpClient c)
        {
            string sufijo = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
            noCertificado = "3000100000040000" + RandomNumberGenerator.GetInt32(1000, 9999);
            var solicitud = new CertificateRequest("CN=EMPRESA DE PRUEBA " + RfcEmisor, llave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            certificado = solicitud.Create(solicitud.SubjectName, X509SignatureGenerator.CreateForRSA(llave, RSASignaturePadding.Pkcs1),
                DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(2), Encoding.ASCII.GetBytes(noCertificado));

            int idCertificado = (int)Post(c, "api/contabilidad/cfd-certificados/update", new JObject
            {
                ["code"] = "CSD" + sufijo, ["nombre"] = "CSD de prueba", ["passwordPK"] = Password, ["idCompany"] = 1, ["idBranch"] = 1,
                ["certificado"] = Archivo(certificado.RawData, "cer"), ["llavePrivada"] = Archivo(LlaveCifrada(), "key")
            })["identity"];
            Serie = "S" + sufijo;
            IdSerie = (int)Post(c, "api/contabilidad/cfdseries/update", new JObject
            {
                ["code"] = Serie, ["idCFDCertificado"] = idCertificado, ["idCompany"] = 1, ["idBranch"] = 1
            })["identity"];
            string rdlc = Convert.ToBase64String(Encoding.UTF8.GetBytes("<Report xmlns=\"http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition\" />"));
            formato = (int)Post(c, "api/kernel/general/formatos/update", new JObject
            {
                ["code"] = "F" + sufijo, ["nombre"] = "Factura", ["idCompany"] = 1, ["idBranch"] = 1,
                ["archivo"] = new JObject { ["_id"] = "", ["owner"] = "dbo-Formatos", ["contentType"] = "binary", ["extension"] = "rdlc", ["content"] = rdlc }
            })["identity"];
        }

        private static JObject Archivo(byte[] contenido, string extension)
        {
            return new JObject { ["_id"] = "", ["owner"] = "accounting-certificados", ["contentType"] = "binary", ["extension"] = extension,
                ["content"] = Convert.ToBase64String(contenido) };
        }

        public byte[] LlaveCifrada()
        {
            return llave.ExportEncryptedPkcs8PrivateKey(Password, new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000));
        }

        public byte[] CertificadoDer => certificado.RawData;

        /// <summary>La empresa 1 emite con RFC de pruebas propio, timbra con el PAC dado e imprime con el formato de prueba.</summary>
        private void Empresa(HttpClient c, string pac)
        {
            int idPac = (int)((JArray)Leer(c, "api/contabilidad/pacs/search-keyword?idBranch=1&keyword=" + pac)).First(p => (string)p["codigo"] == pac)["id"];
            var empresa = (JObject)Leer(c, "api/contabilidad/empresas/get-detail-id?itemID=1");
            empresa["idPac"] = idPac;
            empresa["idFormatoIngreso"] = formato;
            var contribuyente = (JObject)empresa["contribuyente"];
            contribuyente["rfc"] = RfcEmisor;
            contribuyente["razonSocial"] = "Empresa de Prueba SA de CV";
            if ((string)contribuyente["code"] == string.Empty)
                contribuyente["code"] = "EMP-" + RfcEmisor;
            contribuyente["idCompany"] = 1;
            contribuyente["idBranch"] = 1;
            IdEmpresaContribuyente = (int)Post(c, "api/contabilidad/empresas/update", empresa)["idContribuyente"];
        }

        /// <summary>
        /// Un contribuyente receptor nuevo con el RFC dado (el comprobante lo lleva para imprimirse y enviarse).
        /// </summary>
        public static int Contribuyente(HttpClient c, string rfc, string correo = "")
        {
            return (int)Post(c, "api/contabilidad/contribuyentes/update", new JObject
            {
                ["code"] = "C" + Guid.NewGuid().ToString("N").Substring(0, 8), ["rfc"] = rfc, ["razonSocial"] = "Receptor " + rfc,
                ["correo"] = correo, ["idCompany"] = 1, ["idBranch"] = 1
            })["identity"];
        }

        /// <summary>
        /// Comprobante con el encabezado que el servicio llena al generar (setters protegidos).
        /// </summary>
        private sealed class Cfdi : ComprobanteFiscalInfo
        {
            public Cfdi(string serie, long folio, string numeroCertificado, string certificado)
            {
                Serie = serie;
                Folio = folio;
                Fecha = DateTimeOffset.Now.AddMinutes(-5);
                NumeroCertificado = numeroCertificado;
                Certificado = certificado;
            }

            public void Sellar(string sello)
            {
                Sello = sello;
            }
        }

        /// <summary>
        /// CFDI 3.3 de ingreso de un concepto (precio más IVA) de la empresa al receptor, sellado con el CSD de prueba, en el
        /// JSON que recibe comprobantes/update.
        /// </summary>
        public JObject Comprobante(int idContribuyente, string rfcReceptor, decimal precio, int idDestino = 0)
        {
            var mxn = new DivisaInfo { Code = "MXN", Nombre = "Peso mexicano", Decimales = 2 };
            var cfdi = new Cfdi(Serie, RandomNumberGenerator.GetInt32(1, 1000000), noCertificado, Convert.ToBase64String(certificado.RawData))
            {
                Divisa = mxn, FormaPago = "01", TipoComprobante = "I", MetodoPago = "PUE", LugarExpedicion = "64000"
            };
            cfdi.Emisor.RFC = RfcEmisor;
            cfdi.Emisor.Nombre = "Empresa de Prueba SA de CV";
            cfdi.Emisor.RegimenFiscal = "601";
            cfdi.Receptor.RFC = rfcReceptor;
            cfdi.Receptor.Nombre = "Receptor " + rfcReceptor;
            cfdi.Receptor.UsoCFDI = "G03";
            var concepto = new ComprobanteFiscalDetail(mxn)
            {
                ClaveSAT = "01010101", Codigo = "ART-1", Cantidad = 1, ClaveUnidadMedida = "H87", UnidadMedida = "Pieza",
                Descripcion = "Articulo de prueba", ValorUnitario = precio
            };
            var iva = new TrasladoConceptoInfo(mxn, concepto) { Base = precio, Impuesto = "002", TipoFactor = TipoFactor.TASA, TasaOCuota = 0.16M };
            concepto.Impuestos.Traslados.Add(iva);
            cfdi.Details.Add(concepto);
            cfdi.Impuestos.Traslados.Add(new TrasladoInfo { Impuesto = "002", TipoFactor = TipoFactor.TASA, TasaOCuota = 0.16M, Importe = iva.Importe });

            string cadena = ComprobanteFiscalTests.CadenaOriginal(cfdi.GetAsXmlDocument());
            cfdi.Sellar(Convert.ToBase64String(llave.SignData(Encoding.UTF8.GetBytes(cadena), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
            XmlDocument xml = cfdi.GetAsXmlDocument();
            return new JObject
            {
                ["contenidoXML"] = xml.OuterXml, ["idSerie"] = IdSerie, ["serie"] = Serie, ["folio"] = cfdi.Folio, ["fecha"] = cfdi.Fecha,
                ["sello"] = cfdi.Sello, ["numeroCertificado"] = noCertificado, ["idEmpresa"] = 1, ["idSucursal"] = 1, ["emitido"] = true,
                ["idContribuyente"] = idContribuyente, ["idDestino"] = idDestino, ["tipoComprobante"] = "I",
                ["emisor"] = new JObject { ["rfc"] = RfcEmisor, ["nombre"] = cfdi.Emisor.Nombre },
                ["receptor"] = new JObject { ["rfc"] = rfcReceptor, ["nombre"] = cfdi.Receptor.Nombre, ["usoCFDI"] = "G03" }
            };
        }

        /// <summary>Guarda y timbra un comprobante; devuelve su identificador.</summary>
        public string Timbrado(HttpClient c, int idContribuyente, string rfcReceptor, decimal precio, int idDestino = 0)
        {
            string id = (string)Post(c, "api/contabilidad/comprobantes/update", Comprobante(idContribuyente, rfcReceptor, precio, idDestino))["identity"];
            Leer(c, "api/contabilidad/comprobantes/timbrar?idComprobanteFiscal=" + id);
            return id;
        }

        // ------------------------------------------------------------ HTTP, base y cola

        /// <summary>Respuesta cruda: el estado y el cuerpo (los errores de la API vienen como {"error": ...} y 400).</summary>
        public static (bool Ok, string Cuerpo) Enviar(HttpClient c, string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = c.PostAsync(ruta, new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json")).Result;
            return (r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
        }

        public static JToken Post(HttpClient c, string ruta, JToken cuerpo)
        {
            var (ok, respuesta) = Enviar(c, ruta, cuerpo);
            Assert.True(ok, ruta + ": " + respuesta);
            return respuesta.Trim().Length == 0 ? null : JToken.Parse(respuesta);
        }

        public static (bool Ok, string Cuerpo) Pedir(HttpClient c, string ruta)
        {
            HttpResponseMessage r = c.GetAsync(ruta).Result;
            return (r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
        }

        public static JToken Leer(HttpClient c, string ruta)
        {
            var (ok, cuerpo) = Pedir(c, ruta);
            Assert.True(ok, ruta + ": " + cuerpo);
            return cuerpo.Trim().Length == 0 ? null : JToken.Parse(cuerpo);
        }

        /// <summary>Primera columna del primer renglón de una consulta a la base (los resultados que ninguna ruta lee).</summary>
        public static object Consultar(string sql, params (string Nombre, object Valor)[] parametros)
        {
            using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
            using (var cmd = new SqlCommand(sql, cn))
            {
                foreach (var (nombre, valor) in parametros)
                    cmd.Parameters.AddWithValue(nombre, valor);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Encola un trabajo del origen dado (dbo.JobQueueINS), para los que ninguna ruta encola, como los encola una
        /// programación o quien administra la cola.
        /// </summary>
        public static int Encolar(HttpClient c, string origen, string referencia, string parametros)
        {
            int idOrigen = (int)Leer(c, "api/kernel/queue/job-sources/get-detail-code?idBranch=0&code=" + origen)["identity"];
            using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
            using (var cmd = new SqlCommand("dbo.JobQueueINS", cn) { CommandType = CommandType.StoredProcedure })
            {
                cmd.Parameters.Add("@IdJobQueue", SqlDbType.Int).Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@IdJobQueue"].Value = 0;
                cmd.Parameters.AddWithValue("@IdJobOrigen", idOrigen);
                cmd.Parameters.AddWithValue("@Referencia", referencia);
                cmd.Parameters.AddWithValue("@Parametros", parametros);
                cn.Open();
                cmd.ExecuteNonQuery();
                return (int)cmd.Parameters["@IdJobQueue"].Value;
            }
        }

        /// <summary>Espera a que el trabajo termine (completado o con su primer error) y lo devuelve.</summary>
        public static JObject Trabajo(HttpClient c, int id)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            while (true)
            {
                var trabajo = (JObject)Leer(c, "api/kernel/queue/job/get-detail-id?itemID=" + id);
                if ((bool)trabajo["completed"] || (int)trabajo["errorCount"] > 0)
                    return trabajo;
                Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(90), "El trabajo " + id + " no terminó");
                Thread.Sleep(500);
            }
        }

        /// <summary>El último trabajo del origen con la referencia dada (los que encola el código mismo).</summary>
        public static int UltimoTrabajo(HttpClient c, string origen, string referencia)
        {
            string desde = Uri.EscapeDataString(DateTimeOffset.Now.AddHours(-1).ToString("o"));
            string hasta = Uri.EscapeDataString(DateTimeOffset.Now.AddHours(1).ToString("o"));
            var trabajos = (JArray)Leer(c, "api/kernel/queue/job-sources/job-list-tag?sourceTag=" + origen + "&fechaInicial=" + desde + "&fechaFinal=" + hasta);
            return trabajos.Where(j => (string)j["referencia"] == referencia).Select(j => (int)j["id"]).DefaultIfEmpty(0).Max();
        }
    }
}

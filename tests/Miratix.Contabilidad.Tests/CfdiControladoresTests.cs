/*
 * Exercises the web API of each fiscal catalog and document through the shared host, using
 * CfdiEntorno helpers that assert an HTTP success before parsing the body. Catalog routes go
 * through create, update, detail, keyword search, conditional search, deactivation and delete,
 * while document routes stop after update, detail and search. Campos supplies what each catalog
 * needs, and the certificate and series routes first call CfdiEntorno.Preparar so a test CSD
 * exists. Error cases post raw through Enviar and only check that the rejected body contains the
 * expected message.
 */
using System;
using System.Linq;
using System.Net.Http;
using Miratix.Web.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// El recorrido estándar por la API de cada catálogo y documento de los comprobantes fiscales, y los errores que su
    /// código revisa.
    /// </summary>
    [Collection("Host")]
    public class CfdiControladoresTests
    {
        private readonly HttpClient client;

        public CfdiControladoresTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        private static string Codigo()
        {
            // Yields "T" plus the first 8 hex digits of a new Guid in upper case, 9 characters in
            // all, so each call gets a fresh code and avoids the duplicate-code rejection.
            return "T" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        }

        /// <summary>Lo que cada catálogo pide para guardarse (además del código, la empresa y la sucursal).</summary>
        private JObject Campos(string catalogo)
        {
            switch (catalogo)
            {
                case "api/contabilidad/addendas": return new JObject { ["nombre"] = "Addenda" };
                case "api/contabilidad/pacs": return new JObject { ["nombre"] = "PAC", ["clase"] = "Miratix.Business.Contabilidad.PAC_Digibox", ["ensamblado"] = "Miratix.Business.Contabilidad" };
                case "api/contabilidad/contribuyentes": return new JObject { ["rfc"] = "CTR010101AB1", ["razonSocial"] = "Contribuyente" };
                case "api/contabilidad/lista-negra": return new JObject { ["rfc"] = "LNG010101AB1", ["nombreContribuyente"] = "Lista", ["situacion"] = "Presunto", ["fechaSys"] = DateTime.Today };
                case "api/accounting/plantillas-comprobantes": return new JObject { ["nombre"] = "Plantilla" };
                // A series is rejected without a certificate, so an existing certificate id is
                // looked up first.
                case "api/contabilidad/cfdseries": return new JObject { ["idCFDCertificado"] = Certificado() };
                // Reached by the cfd-certificados route; the certificate and its encrypted private
                // key travel base64-encoded inside file objects with an empty _id.
                default:
                    CfdiEntorno entorno = CfdiEntorno.Preparar(client);
                    return new JObject
                    {
                        ["nombre"] = "CSD", ["passwordPK"] = CfdiEntorno.Password,
                        ["certificado"] = new JObject { ["_id"] = "", ["owner"] = "c", ["contentType"] = "binary", ["extension"] = "cer", ["content"] = Convert.ToBase64String(entorno.CertificadoDer) },
                        ["llavePrivada"] = new JObject { ["_id"] = "", ["owner"] = "c", ["contentType"] = "binary", ["extension"] = "key", ["content"] = Convert.ToBase64String(entorno.LlaveCifrada()) }
                    };
            }
        }

        private int Certificado()
        {
            CfdiEntorno.Preparar(client);
            // First throws on an empty list; Preparar registers a certificate for company 1
            // beforehand.
            return (int)((JArray)CfdiEntorno.Leer(client, "api/contabilidad/cfd-certificados/vigencias?idEmpresa=1")).First()["id"];
        }

        [Theory]
        [InlineData("api/contabilidad/addendas")]
        [InlineData("api/contabilidad/pacs")]
        [InlineData("api/contabilidad/contribuyentes")]
        [InlineData("api/contabilidad/lista-negra")]
        [InlineData("api/accounting/plantillas-comprobantes")]
        [InlineData("api/contabilidad/cfd-certificados")]
        [InlineData("api/contabilidad/cfdseries")]
        public void Catalogo_RecorridoEstandar(string ruta)
        {
            // Starts from the server's create template so its defaults are kept; Merge then adds
            // the catalog fields, and code, company and branch are set afterwards so Campos cannot
            // override them.
            var item = (JObject)CfdiEntorno.Leer(client, ruta + "/create");
            string codigo = Codigo();
            item.Merge(Campos(ruta));
            item["code"] = codigo;
            item["idCompany"] = 1;
            item["idBranch"] = 1;

            // Catalogs return an integer identity, unlike documents, which return a string.
            int id = (int)CfdiEntorno.Post(client, ruta + "/update", item)["identity"];
            Assert.Equal(codigo, (string)CfdiEntorno.Leer(client, ruta + "/get-detail-id?itemID=" + id)["code"]);
            Assert.Contains(CfdiEntorno.Leer(client, ruta + "/search-keyword?idBranch=1&keyword=" + codigo), r => (int)r["id"] == id);
            Assert.Contains(CfdiEntorno.Post(client, ruta + "/search?idBranch=1", new JObject { ["conditions"] = new JArray() })["rows"], r => (int)r["id"] == id);
            // The item is deactivated and the inactive flag checked before deleting, so both
            // status change and delete are covered in one pass.
            CfdiEntorno.Post(client, ruta + "/change-status?itemID=" + id + "&active=false", new JObject());
            Assert.False((bool)CfdiEntorno.Leer(client, ruta + "/get-detail-id?itemID=" + id)["active"]);
            // The helpers only send POST and GET, so delete goes through the client directly.
            Assert.True(client.DeleteAsync(ruta + "/delete?itemID=" + id).Result.IsSuccessStatusCode);
        }

        [Theory]
        [InlineData("api/contabilidad/comprobantes")]
        [InlineData("api/contabilidad/comprobante-cancelacion")]
        public void Documento_RecorridoEstandar(string ruta)
        {
            var documento = (JObject)CfdiEntorno.Leer(client, ruta + "/create");
            documento["idSucursal"] = 1;
            // Only "comprobantes" ends this way; for it a sealed invoice for receptor
            // XAXX010101000 with price 1 is merged in, while the cancellation document needs just
            // a date.
            if (ruta.EndsWith("comprobantes"))
                documento.Merge(CfdiEntorno.Preparar(client).Comprobante(CfdiEntorno.Contribuyente(client, "XAXX010101000"), "XAXX010101000", 1M));
            else
                documento["fechaComprobante"] = DateTime.Today;

            string id = (string)CfdiEntorno.Post(client, ruta + "/update", documento)["identity"];
            Assert.Equal(id, (string)CfdiEntorno.Leer(client, ruta + "/get-detail?documentID=" + id)["identity"]);
            Assert.Contains(CfdiEntorno.Post(client, ruta + "/search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"], r => (string)r["id"] == id);
        }

        [Theory]
        [InlineData("api/contabilidad/pacs", "{}", "El nombre es un campo requerido.")]
        [InlineData("api/contabilidad/contribuyentes", "{rfc:'',razonSocial:'Sin RFC'}", "El RFC es un campo requerido.")]
        [InlineData("api/contabilidad/cfdseries", "{idCFDCertificado:0}", "La serie debe tener asignado un certificdo.")]
        [InlineData("api/contabilidad/cfdseries", "{idCFDCertificado:999999}", "Uno o mas de los datos contienen un valor inválido")]
        [InlineData("api/contabilidad/addendas", "{nombre:'Repetida'}", "Ya existe un elemento con el mismo código.")]
        public void Catalogo_ErroresQueRevisaElCodigo(string ruta, string campos, string error)
        {
            var item = JObject.Parse(campos);
            // The duplicate case uses the fixed code REPETIDA so the second post collides with the
            // first.
            item["code"] = error.StartsWith("Ya existe") ? "REPETIDA" : Codigo();
            item["idCompany"] = 1;
            item["idBranch"] = 1;
            // This first post's outcome is ignored, so it works whether it creates the item or the
            // code already exists from an earlier run.
            if (error.StartsWith("Ya existe"))
                CfdiEntorno.Enviar(client, ruta + "/update", item);

            // Enviar does not assert, letting the test inspect a failed status and its body.
            var (ok, respuesta) = CfdiEntorno.Enviar(client, ruta + "/update", item);

            Assert.False(ok);
            Assert.Contains(error, respuesta);
        }
    }
}

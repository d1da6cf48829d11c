using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Miratix.Web.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Trabajos de la cola de los comprobantes fiscales cuyo SQL lleva lógica, ejecutados por el ejecutor de la cola del
    /// host; los que ninguna ruta encola se encolan como lo haría una programación.
    /// </summary>
    [Collection("Host")]
    public class CfdiTrabajosTests
    {
        private readonly HttpClient client;

        public CfdiTrabajosTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        private void Completado(string origen, string parametros = "")
        {
            JObject trabajo = CfdiEntorno.Trabajo(client, CfdiEntorno.Encolar(client, origen, "Prueba " + Guid.NewGuid().ToString("N"), parametros));
            Assert.True((bool)trabajo["completed"], (string)trabajo["errorMessage"]);
        }

        private bool EnListaEfo(string rfc)
        {
            return (bool)CfdiEntorno.Leer(client, "api/contabilidad/contribuyentes/in-lista-negra-efo?RFC=" + rfc + "&IdEmpresa=1");
        }

        /// <summary>
        /// La lista del SAT (la del sustituto) se carga dos veces sin repetir RFC; sólo presuntos y definitivos son EFO.
        /// </summary>
        [Fact]
        public void ListaEfo_SeDescargaSinRepetirseYMarcaLosEfo()
        {
            Completado("ACCOUNTING_EFO_DOWNLOAD");
            Completado("ACCOUNTING_EFO_DOWNLOAD");

            Assert.Single((JArray)CfdiEntorno.Leer(client, "api/contabilidad/lista-negra/search-keyword?idBranch=1&keyword=EFO150101AB1"));
            Assert.True(EnListaEfo("EFO150101AB1"));
            Assert.True(EnListaEfo("EFO160202CD2"));
            Assert.False(EnListaEfo("EFO170303EF3"));
            Assert.False(EnListaEfo("AAA010101AAA"));
        }

        /// <summary>
        /// Cada RFC por revisar se consulta con el PAC de su empresa y queda su resultado.
        /// </summary>
        [Fact]
        public void ValidarRfc_ConsultaLosRfcPendientesConElPac()
        {
            CfdiEntorno.Preparar(client);
            CfdiEntorno.Contribuyente(client, "VAL010101AB1");
            CfdiEntorno.Contribuyente(client, "RFC-MAL");

            Completado("ACCOUNTING_VALIDAR_RFC");

            Assert.Equal(true, CfdiEntorno.Consultar("SELECT Valido FROM Accounting.ContribuyentesVerificaciones WHERE RFC = 'VAL010101AB1'"));
            Assert.Equal(false, CfdiEntorno.Consultar("SELECT Valido FROM Accounting.ContribuyentesVerificaciones WHERE RFC = 'RFC-MAL'"));
        }

        /// <summary>
        /// Las plantillas con dirección se descargan (aquí de un archivo local) y quedan como archivo de la plantilla.
        /// </summary>
        [Fact]
        public void Plantillas_SeDescarganYQuedanEnLaPlantilla()
        {
            string xslt = Path.Combine(Path.GetTempPath(), "plantilla-" + Guid.NewGuid().ToString("N") + ".xslt");
            File.WriteAllText(xslt, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\" />");
            int id = (int)CfdiEntorno.Post(client, "api/accounting/plantillas-comprobantes/update", new JObject
            {
                ["code"] = "P" + Guid.NewGuid().ToString("N").Substring(0, 8), ["nombre"] = "Plantilla de prueba", ["url"] = new Uri(xslt).AbsoluteUri,
                ["idCompany"] = 1, ["idBranch"] = 1
            })["identity"];

            Completado("ACCOUNTING_PLANTILLAS_COMPROBANTES");

            var plantilla = (string)CfdiEntorno.Leer(client, "api/accounting/plantillas-comprobantes/get-detail-id?itemID=" + id)["plantilla"];
            Assert.NotEqual(Guid.Empty, Guid.Parse(plantilla));
        }

        /// <summary>
        /// Cada comprobante timbrado del día se consulta en el SAT y queda su vigencia.
        /// </summary>
        [Fact]
        public void ValidarComprobantes_RevisaCadaTimbradoDelDia()
        {
            CfdiEntorno entorno = CfdiEntorno.Preparar(client);
            int receptor = CfdiEntorno.Contribuyente(client, "XAXX010101000");
            string[] ids = { entorno.Timbrado(client, receptor, "XAXX010101000", 20M), entorno.Timbrado(client, receptor, "XAXX010101000", 30M) };

            Completado("ACCOUNTING_VALIDAR_COMPROBANTES", new JObject { ["fecha"] = DateTime.UtcNow.ToString("yyyy-MM-dd") }.ToString());

            foreach (string id in ids)
                Assert.Equal(true, CfdiEntorno.Consultar("SELECT Vigente FROM Accounting.ComprobantesVerificaciones WHERE IdComprobante = @Id", ("@Id", id)));
        }

        /// <summary>
        /// Una solicitud de cancelación aplicada (cancelada ante el SAT) pasa a autorizada cuando el trabajo la evalúa.
        /// </summary>
        [Fact]
        public void CancelacionAplicada_SeAutorizaCuandoElSatLaCancelo()
        {
            CfdiEntorno entorno = CfdiEntorno.Preparar(client);
            int receptor = CfdiEntorno.Contribuyente(client, "XAXX010101000");
            string comprobante = entorno.Timbrado(client, receptor, "XAXX010101000", 40M);
            const string Ruta = "api/contabilidad/comprobante-cancelacion/";
            var cancelacion = (JObject)CfdiEntorno.Leer(client, Ruta + "create");
            cancelacion["idComprobante"] = comprobante;
            cancelacion["fechaComprobante"] = DateTime.UtcNow.Date;
            cancelacion["idSucursal"] = 1;
            string id = (string)CfdiEntorno.Post(client, Ruta + "update", cancelacion)["identity"];
            CfdiEntorno.Post(client, Ruta + "next-step?documentID=" + id + "&idWorkflowStep=1", new JObject());
            Assert.Equal("APLICAR", (string)CfdiEntorno.Leer(client, Ruta + "get-detail?documentID=" + id)["currentStep"]["tag"]);

            Completado("ACCOUNTING_COMPROBAR_CANCELACION", new JObject { ["fecha"] = DateTime.UtcNow.ToString("yyyy-MM-dd") }.ToString());

            Assert.Equal("AUTORIZAR", (string)CfdiEntorno.Leer(client, Ruta + "get-detail?documentID=" + id)["currentStep"]["tag"]);
            Assert.True((bool)CfdiEntorno.Leer(client, "api/contabilidad/comprobantes/get-detail?documentID=" + comprobante)["cancelado"]);
        }
    }
}

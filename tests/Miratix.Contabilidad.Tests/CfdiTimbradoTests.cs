using System;
using System.Linq;
using System.Net.Http;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Web.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Comprobante fiscal de punta a punta por la API: se guarda, se timbra con el PAC de la empresa, se consulta en el SAT,
    /// se cancela y se vuelve a consultar; el PAC, el SAT y Dalvolio son el sustituto stubs/Timbrado.
    /// </summary>
    [Collection("Host")]
    public class CfdiTimbradoTests
    {
        private const string Comprobantes = "api/contabilidad/comprobantes/";
        private readonly HttpClient client;

        public CfdiTimbradoTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        private string Validar(string ruta, string id)
        {
            return CfdiEntorno.Pedir(client, Comprobantes + ruta + "?idComprobanteFiscal=" + id).Cuerpo;
        }

        [Theory]
        [InlineData("DIGIBOX")]
        [InlineData("FORMASDIGITALES")]
        public void Comprobante_SeTimbraConsultaYCancela(string pac)
        {
            CfdiEntorno entorno = CfdiEntorno.Preparar(client, pac);
            int receptor = CfdiEntorno.Contribuyente(client, "XAXX010101000");
            string id = (string)CfdiEntorno.Post(client, Comprobantes + "update", entorno.Comprobante(receptor, "XAXX010101000", 100M))["identity"];

            CfdiEntorno.Leer(client, Comprobantes + "timbrar?idComprobanteFiscal=" + id);
            JObject timbrado = (JObject)CfdiEntorno.Leer(client, Comprobantes + "get-detail?documentID=" + id);
            string uuid = (string)timbrado["timbreFiscal"]["uuid"];
            Assert.Matches("^[0-9A-F]{8}-[0-9A-F]{4}-", uuid);
            Assert.Equal((string)timbrado["sello"], (string)timbrado["timbreFiscal"]["selloCFD"]);
            Assert.Contains("TimbreFiscalDigital", Validar("xml", id));
            Assert.Contains("ya tiene un timbre fiscal", Validar("timbrar", id));

            Assert.Equal("true", Validar("validar-comprobante-sat", id));

            string acuse = Validar("cancelar", id);
            Assert.Contains("<UUID>" + uuid + "</UUID><EstatusUUID>201</EstatusUUID>", acuse);

            Assert.Equal("false", Validar("validar-comprobante-sat-by-idComprobante", id));
            JObject cancelado = (JObject)CfdiEntorno.Leer(client, Comprobantes + "get-detail?documentID=" + id);
            Assert.True((bool)cancelado["cancelado"]);
            Assert.Equal(0, (int)cancelado["status"]);
            Assert.Equal(acuse, (string)cancelado["acuseCancelacion"]);
        }

        /// <summary>
        /// Sin timbre no hay nada que consultar: el SAT contesta que la expresión impresa no es válida.
        /// </summary>
        [Fact]
        public void SinTimbre_ElSatNoLoEncuentra()
        {
            CfdiEntorno entorno = CfdiEntorno.Preparar(client);
            int receptor = CfdiEntorno.Contribuyente(client, "XAXX010101000");
            string id = (string)CfdiEntorno.Post(client, Comprobantes + "update", entorno.Comprobante(receptor, "XAXX010101000", 10M))["identity"];

            Assert.Contains("N - 601", Validar("validar-comprobante-sat", id));
        }

        /// <summary>
        /// Un comprobante que pide la aceptación del receptor no se cancela; la solicitud que el emisor manda al PAC queda
        /// en proceso y el trabajo ACCOUNTING_ACEPTACION_RECHAZO la descarga como solicitud pendiente del receptor.
        /// </summary>
        [Fact]
        public void CancelacionConAceptacion_QuedaPendienteDelReceptor()
        {
            CfdiEntorno entorno = CfdiEntorno.Preparar(client);
            string id = entorno.Timbrado(client, entorno.IdEmpresaContribuyente, CfdiEntorno.RfcEmisor, 10000M);
            string uuid = (string)CfdiEntorno.Leer(client, Comprobantes + "get-detail?documentID=" + id)["timbreFiscal"]["uuid"];

            Assert.Contains("requiere", Validar("cancelar", id));

            // El emisor pide la cancelación al PAC de la empresa (el del catálogo) con su CSD.
            int idPac = (int)((JArray)CfdiEntorno.Leer(client, "api/contabilidad/pacs/search-keyword?idBranch=1&keyword=DIGIBOX")).First()["id"];
            JObject digibox = (JObject)CfdiEntorno.Leer(client, "api/contabilidad/pacs/get-detail-id?itemID=" + idPac);
            var pac = new PAC_Digibox();
            pac.IniciarSesion(CfdiEntorno.RfcEmisor, (string)digibox["usuario"], (string)digibox["password"], (string)digibox["urlLogin"]);
            var csd = new CFDCertificadoInfo { PasswordPK = CfdiEntorno.Password };
            csd.Certificado.Content = entorno.CertificadoDer;
            csd.LlavePrivada.Content = entorno.LlaveCifrada();
            Assert.Contains("<EstatusUUID>201</EstatusUUID>", pac.Cancelar(new[] { uuid }, CfdiEntorno.RfcEmisor, csd, (string)digibox["urlCancelacion"]));

            JObject trabajo = CfdiEntorno.Trabajo(client, CfdiEntorno.Encolar(client, JobAceptacionRechazo.TAG, "Prueba " + uuid, string.Empty));
            Assert.True((bool)trabajo["completed"], (string)trabajo["errorMessage"]);
            Assert.Equal(id, CfdiEntorno.Consultar("SELECT IdComprobante FROM Accounting.CancelacionesSolicitudes WHERE UUID = @UUID",
                ("@UUID", uuid)));
        }

        /// <summary>
        /// Timbrado con destino de servicio web: el trabajo de destinos lo manda a Dalvolio, que lo guarda; mandarlo otra vez
        /// (reset-envio-facturas sin trabajo) termina en el rechazo de Dalvolio.
        /// </summary>
        [Fact]
        public void Destino_DalvolioRecibeElComprobanteUnaVez()
        {
            CfdiEntorno entorno = CfdiEntorno.Preparar(client);
            // Los destinos no tienen servicio que los escriba: se dan de alta en la tabla. Dalvolio es el mismo sustituto
            // que atiende al PAC (su dirección sale del catálogo de PAC).
            int idPac = (int)((JArray)CfdiEntorno.Leer(client, "api/contabilidad/pacs/search-keyword?idBranch=1&keyword=DIGIBOX")).First()["id"];
            var sustituto = new Uri((string)CfdiEntorno.Leer(client, "api/contabilidad/pacs/get-detail-id?itemID=" + idPac)["urlTimbrado"]);
            int destino = Convert.ToInt32(CfdiEntorno.Consultar("INSERT INTO Accounting.ComprobantesDestinos (IdEmpresa, Nombre, MetodoEnvio, Address) " +
                "VALUES (1, 'Dalvolio', 'W', @Address); SELECT MAX(IdComprobanteDestino) FROM Accounting.ComprobantesDestinos",
                ("@Address", new Uri(sustituto, "/dalvolio/wseDocRecibo.asmx").AbsoluteUri)));
            int receptor = CfdiEntorno.Contribuyente(client, "XEXX010101000");
            string id = entorno.Timbrado(client, receptor, "XEXX010101000", 50M, destino);

            JObject envio = CfdiEntorno.Trabajo(client, CfdiEntorno.UltimoTrabajo(client, "ACCOUNTING_COMPROBANTES_DESTINOS", id));
            Assert.True((bool)envio["completed"], (string)envio["errorMessage"]);

            CfdiEntorno.Post(client, Comprobantes + "reset-envio-facturas",
                new JArray(new JObject { ["idComprobante"] = id, ["idJob"] = 0, ["idComprobanteDestino"] = destino }));
            JObject reenvio = CfdiEntorno.Trabajo(client, CfdiEntorno.UltimoTrabajo(client, "ACCOUNTING_COMPROBANTES_DESTINOS", id));
            Assert.False((bool)reenvio["completed"]);
            Assert.Contains("ya fue recibido", (string)reenvio["errorMessage"]);
        }
    }
}

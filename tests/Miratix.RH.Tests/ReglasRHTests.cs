/*
 * Checks payroll receipt collections and the time-clock client without any database. The
 * subcontracting and relation collections are filled directly, and their deduplication is checked
 * through Count, the indexer and enumeration order. The device client is tested two ways: with a
 * null configuration it must throw a BusinessException, and with a configuration it must post a
 * SOAP ExecuteMethod request to an in-process HttpListener bound to a port chosen by PuertoLibre.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Miratix.Business.RH;
using Miratix.Kernel.Business;
using Xunit;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Reglas de RH que no necesitan la base: renglones del recibo de nómina y el cliente del reloj checador.
    /// </summary>
    public class ReglasRHTests
    {
        [Fact]
        public void SubcontratacionRepetidaActualizaElPorcentajeEnLugarDeAgregarOtroRenglon()
        {
            // Adding the same first key twice must not add a row: after three Adds, Count stays 2
            // and the first row holds 0.25 instead of 0.40.
            var subcontrataciones = new ReciboNominaInfo.SubContratacionCollection();
            subcontrataciones.Add("AAA010101AAA", 0.40m);
            subcontrataciones.Add("BBB010101BBB", 0.60m);
            subcontrataciones.Add("AAA010101AAA", 0.25m);

            Assert.Equal(2, subcontrataciones.Count);
            Assert.Equal(0.25m, subcontrataciones[0].PorcentajeTiempo);
        }

        [Fact]
        public void RelacionConElMismoUuidNoSeRepite()
        {
            var relaciones = new ReciboNominaInfo.RelaccionesCollection();
            relaciones.Add("A1", new DateTime(2024, 1, 15), "UUID-1");
            // This single-argument Add carries only the UUID that the first relation already has,
            // so Assert.Single expects it to be dropped.
            relaciones.Add("UUID-1");

            Assert.Single(relaciones);
        }

        [Fact]
        public void RelacionesDistintasSinUuidSeConservanAmbas()
        {
            var relaciones = new ReciboNominaInfo.RelaccionesCollection();
            // Both relations have a null UUID, so neither is treated as a repeat; the Select also
            // checks that insertion order is kept.
            relaciones.Add("A1", new DateTime(2024, 1, 15), null);
            relaciones.Add("A2", new DateTime(2024, 1, 22), null);

            Assert.Equal(new[] { "A1", "A2" }, relaciones.Select(r => r.IdComprobante));
        }

        [Fact]
        public void RelojSinConfiguracionDeConexionDaErrorDeNegocio()
        {
            var ex = Assert.Throws<BusinessException>(() => new ZKDeviceClient().TestConnection(null));
            Assert.Equal("Configuración de dispositivo no definda", ex.Message);
        }

        [Fact]
        public async Task RelojPruebaLaConexionPorElServicioRemotoDelChecador()
        {
            // Using a port taken from PuertoLibre keeps the listener from colliding with one
            // already bound on the machine.
            int puerto = PuertoLibre();
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + puerto + "/ClientService/");
            listener.Start();

            string peticion = null;
            string soapAction = null;
            // Serves exactly one request: GetContext blocks until TestConnection calls in, and the
            // SOAPAction header and body are kept in locals that are read only after the await.
            Task servidor = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                soapAction = context.Request.Headers["SOAPAction"];
                using (var reader = new StreamReader(context.Request.InputStream))
                    peticion = reader.ReadToEnd();
                // The envelope's ExecuteMethodResult of true is what TestConnection must turn into
                // the returned value.
                byte[] respuesta = Encoding.UTF8.GetBytes(
                    "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                    "<ExecuteMethodResponse xmlns=\"http://tempuri.org/\"><ExecuteMethodResult>true</ExecuteMethodResult></ExecuteMethodResponse>" +
                    "</s:Body></s:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(respuesta, 0, respuesta.Length);
                context.Response.Close();
            });

            // DireccionEnlace and PuertoEnlace point the client at the listener, while IP and Port
            // describe the device itself; only the listener's reply decides the result here.
            var conexion = new DeviceConnection { DireccionEnlace = "127.0.0.1", PuertoEnlace = puerto, IP = "127.0.0.1", Port = 4370 };
            bool conectado = new ZKDeviceClient().TestConnection(conexion);
            // Awaiting the server guarantees soapAction and peticion are written before the
            // asserts, and rethrows any failure from the listener thread.
            await servidor;

            Assert.True(conectado);
            Assert.Contains("IClientService/ExecuteMethod", soapAction);
            Assert.Contains("<method>TestConnection</method>", peticion);
            Assert.Contains("Miratix.Business.RH.ZKDevice", peticion);
        }

        private static int PuertoLibre()
        {
            // Binding to port 0 lets the OS pick a free loopback port, which is read back and then
            // released so HttpListener can take it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return puerto;
        }
    }
}

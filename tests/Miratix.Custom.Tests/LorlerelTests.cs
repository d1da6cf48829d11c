/*
 * Integration test that makes sure a local digital-storage stub listens on a fixed port and
 * registers a storage directory for a random company. It then builds an accounting policy whose
 * two detail lines reference two vouchers and runs the LORLEREL_POLIZA_COMPROBANTE process through
 * the host. Finally it checks the import flag and the validation rows written for each voucher.
 * The constructor logs in and keeps the session id, which FileService and the directory facade
 * need directly. Sql, Codigo, Ejecutar and Completo are reached through the static import of
 * CustomEntorno.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using Lorlerel.Custom;
using Miratix.Data;
using Miratix.Kernel.Business;
using FileInfo = Miratix.Kernel.Business.FileInfo;
using Miratix.Web.Tests;
using Newtonsoft.Json.Linq;
using Xunit;
using static Miratix.Custom.Tests.CustomEntorno;

namespace Miratix.Custom.Tests
{
    /// <summary>
    /// Lorlerel (019): los comprobantes ligados a una póliza se suben al almacén digital (stubs/AlmacenDigital) por la
    /// cola, y cada uno queda con el resultado de sus validaciones.
    /// </summary>
    [Collection("Host")]
    public class LorlerelTests : IDisposable
    {
        /// <summary>
        /// The TCP probe, the stub start command and the directory URL all use this port, so all
        /// three must agree.
        /// </summary>
        private const int PuertoAlmacen = 14340;
        private readonly HttpClient client;
        private readonly Guid sessionID;

        public LorlerelTests(MiratixHost host)
        {
            client = host.Entrar();
            // Entrar leaves the session id in a default request header, and it is parsed back here
            // for calls made outside HTTP.
            sessionID = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
            // This runs for every test instance, but once the stub is up the TCP probe succeeds
            // and nothing is started.
            AsegurarAlmacen();
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Only a SocketException from the connect attempt starts the stub, so a port that already
        /// accepts connections is reused as it is.
        /// </summary>
        private static void AsegurarAlmacen()
        {
            try
            {
                using (var tcp = new TcpClient())
                    tcp.Connect("127.0.0.1", PuertoAlmacen);
            }
            catch (SocketException)
            {
                // Five levels up from the test output folder is taken as the root that holds
                // stubs/AlmacenDigital/start, so a different output layout breaks this path.
                string raiz = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
                using (Process p = Process.Start(new ProcessStartInfo("bash", "stubs/AlmacenDigital/start " + PuertoAlmacen) { WorkingDirectory = raiz }))
                {
                    // The script's exit code is the only check that the start worked, and any
                    // value other than 0 fails the test here.
                    p.WaitForExit();
                    Assert.Equal(0, p.ExitCode);
                }
            }
        }

        /// <summary>Comprobante emitido por el RFC dado, guardado con su XML en el servidor de archivos; devuelve su UUID.</summary>
        private string Comprobante(string idComprobante, string rfcEmisor, int folio)
        {
            // A fresh GUID in upper case is used for each voucher, and the assertions locate that
            // voucher's rows by this exact string.
            string uuid = Guid.NewGuid().ToString().ToUpperInvariant();
            // The issuer RFC is placed in the XML, and the later RFC validation is expected to
            // pass for one issuer and fail for the other.
            string xml = "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" Serie=\"L\" Folio=\"" + folio + "\"><cfdi:Emisor Rfc=\"" + rfcEmisor +
                "\"/><cfdi:Receptor Rfc=\"XAXX010101000\"/><cfdi:Complemento><tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" UUID=\"" +
                uuid + "\"/></cfdi:Complemento></cfdi:Comprobante>";
            // The connection is closed in the finally block even when Save throws, in which case
            // no voucher row is inserted.
            IDbConnection conexion = DataServices.OpenConnection();
            FileInfo archivo;
            try
            {
                archivo = new FileService(sessionID, conexion).Save(new FileInfo { Owner = "comprobantes", ContentType = "xml", Extension = "xml", Content = Encoding.UTF8.GetBytes(xml) });
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
            // The row carries the same UUID and issuer RFC as the XML and points to the saved file
            // through archivo.ID.
            Sql("INSERT INTO Accounting.Comprobantes (IdComprobante, FechaSys, UUID, Serie, Folio, IdComprobanteTipo, Archivo, RFCEmisor) VALUES (@i, @f, @u, 'L', @n, 1, @a, @r)",
                ("@i", idComprobante), ("@f", DateTime.Today), ("@u", uuid), ("@n", folio), ("@a", archivo.ID), ("@r", rfcEmisor));
            return uuid;
        }

        /// <summary>
        /// La póliza tiene dos movimientos con comprobantes: el emitido por el RFC de la empresa del almacén se importa válido
        /// con sus tres validaciones; el de otro RFC se sube pero queda sin importar, con la validación del RFC en error.
        /// </summary>
        [Fact]
        public void PolizaComprobante_SubeLosComprobantesDeLaPolizaAlAlmacen()
        {
            // A random six-digit company id keeps the directory link from clashing with other
            // runs, and the same number is later sent as IdSucursal.
            int empresa = new Random().Next(100000, 999999);
            int directorio = new DirectorioAlmacenDigitalFacade().Update(sessionID, new DirectorioAlmacenDigitalInfo
            {
                Code = Codigo("A"), Nombre = "Almacén", URL = "http://127.0.0.1:" + PuertoAlmacen, Usuario = "lorlerel", Contrasena = "lorlerel",
                GuidEmpresa = "3f0e8a52-5c1b-4d6e-9a7f-2b8c4d1e6f90", IdCompany = 1, IdBranch = 1
            }).Identity;
            Sql("INSERT INTO Lorlerel.EmpresasDirectorios (IdEmpresa, IdDirectorioAlmacenDigital) VALUES (@e, @d)", ("@e", empresa), ("@d", directorio));

            // Each Codigo result is right-padded with '0' to 18 characters, and the padded strings
            // serve as the policy id and the voucher ids.
            string poliza = Codigo("POL").PadRight(18, '0'), valido = Codigo("CV").PadRight(18, '0'), ajeno = Codigo("CA").PadRight(18, '0');
            // Folio 1 comes from the issuer expected to validate, and folio 2 from a different
            // RFC.
            string uuidValido = Comprobante(valido, "EPR010101AB1", 1), uuidAjeno = Comprobante(ajeno, "OTR010101AB1", 2);
            // RETURNING makes Sql yield the new account id as a scalar, which is converted to int.
            int cuenta = Convert.ToInt32(Sql("INSERT INTO Accounting.Cuentas (Codigo, IdEmpresa, IdSucursal, Nombre) VALUES (@c, 1, 1, 'Clientes') RETURNING IdCuenta", ("@c", Codigo("CTA"))));
            Sql("INSERT INTO Accounting.PolizasTit (IdPolizaTit, FechaSys, IdSucursal, IdStatus, IdEmpresa) VALUES (@p, @f, 1, 2, 1)", ("@p", poliza), ("@f", DateTime.Today));
            // One detail line is inserted per voucher, with IdReferencia holding the voucher id;
            // this is how the policy points to its vouchers.
            foreach (string comprobante in new[] { valido, ajeno })
                Sql("INSERT INTO Accounting.PolizasDet (IdPolizaTit, FechaSys, IdCuenta, Afectador, Importe, IdReferencia) VALUES (@p, @f, @c, 'C', 100, @r)",
                    ("@p", poliza), ("@f", DateTime.Today), ("@c", cuenta), ("@r", comprobante));

            JObject parametros = new JObject { ["IdPolizaTit"] = poliza, ["Fecha"] = DateTime.Today, ["Origen"] = "LorlerelEsp", ["IdSucursal"] = empresa };
            // The process result must pass Completo before any database state is checked.
            Completo(Ejecutar(client, "LORLEREL_POLIZA_COMPROBANTE", parametros.ToString()));

            Assert.True((bool)Sql("SELECT Importado FROM Lorlerel.PolizasComprobantes WHERE UUID = @u AND IdPolizaTit = @p", ("@u", uuidValido), ("@p", poliza)));
            // COUNT(*) comes back as a 64-bit value, hence the comparison with 3L. All three
            // validations of the valid voucher must be OK.
            Assert.Equal(3L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Lorlerel.PolizasComprobantesValidaciones WHERE UUID = @u AND ValidacionResultado = 'OK'", ("@u", uuidValido))));
            // The foreign voucher still has a row in PolizasComprobantes, so it was processed, but
            // its Importado flag is false.
            Assert.False((bool)Sql("SELECT Importado FROM Lorlerel.PolizasComprobantes WHERE UUID = @u", ("@u", uuidAjeno)));
            Assert.Equal("ERROR", Sql("SELECT ValidacionResultado FROM Lorlerel.PolizasComprobantesValidaciones WHERE UUID = @u AND CodigoValidacion = 'RFC'", ("@u", uuidAjeno)));
        }
    }
}

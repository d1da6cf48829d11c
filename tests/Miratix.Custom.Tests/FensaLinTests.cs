/*
 * Integration tests for custom background jobs and custom routes, all run against the shared
 * "Host" collection fixture, which in xUnit also keeps them from running in parallel with each
 * other. Tests seed data in three ways: parameterised SQL through CustomEntorno.Sql, the generic
 * create/update routes through Alta, or the business facades called in-process with the session
 * ID. They then trigger work by enqueueing a job and polling it, by uploading a file as a
 * collection format, or by calling a custom route. Finally they read the outcome back with SQL or
 * detail routes. Codes and order IDs are built from random GUID fragments, and seed rows with
 * fixed IDs use ON CONFLICT DO NOTHING, so tests can be repeated on the same database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Miratix.Business.Translator;
using Miratix.Web.Tests;
using Newtonsoft.Json.Linq;
using Xunit;
using static Miratix.Custom.Tests.CustomEntorno;

namespace Miratix.Custom.Tests
{
    /// <summary>
    /// FensaLin (018): los trabajos de la cola sobre datos hechos aquí (los que dejan Dorrivan y los dispositivos se
    /// escriben por SQL: ninguna ruta los escribe) y las rutas de contribuyentes repetidos y del servicio cliente.
    /// </summary>
    [Collection("Host")]
    public class FensaLinTests : IDisposable
    {
        /// <summary>
        /// HttpClient whose default headers carry the session; every API helper from CustomEntorno
        /// receives it explicitly.
        /// </summary>
        private readonly HttpClient client;
        /// <summary>
        /// The same session as a Guid, needed by the facades (EnsambladoFacade, DriverFacade) that
        /// are called in-process rather than through HTTP.
        /// </summary>
        private readonly Guid sessionID;

        public FensaLinTests(MiratixHost host)
        {
            client = host.Entrar();
            // The session ID is read back from the client's default headers. First() throws when
            // the header is absent, so a missing session fails the constructor before any test
            // body runs.
            sessionID = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
        }

        /// <summary>
        /// xUnit creates one instance per test and calls Dispose after it, so each test's client is
        /// released when that test ends.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Un archivo de reestructura subido como formato de cobranza se transpila en la cola con la clase de FensaLin, que
        /// guarda la reestructura y encola REESTRUCTURA_UPDATE: el cliente pasa a la sucursal, zona y ruta del archivo; el
        /// renglón de un cliente que no existe queda con su error y la reestructura con errores (E).
        /// </summary>
        [Fact]
        public void Reestructura_SeImportaPorLaColaYMueveAlCliente()
        {
            // Random codes keep the branch, zone, route and customer unique across runs. The CSV
            // refers to the branch, zone and route by these codes and to the customer by its
            // numeric ID.
            string sucursal = Codigo("S"), zona = Codigo("Z"), ruta = Codigo("R"), cliente = Codigo("C");
            // Convert.ToInt32 is used instead of a cast because ExecuteScalar returns a boxed
            // value whose numeric type depends on the column, and Convert accepts either int or
            // long.
            int idSucursal = Convert.ToInt32(Sql("INSERT INTO dbo.Sucursales (Codigo, IdEmpresa, Nombre) VALUES (@c, 1, @c) RETURNING IdSucursal", ("@c", sucursal)));
            int idZona = Convert.ToInt32(Sql("INSERT INTO Distribution.Celulas (Codigo, IdEmpresa, IdSucursal, Nombre) VALUES (@c, 1, @s, @c) RETURNING IdCelula", ("@c", zona), ("@s", idSucursal)));
            int idRuta = Convert.ToInt32(Sql("INSERT INTO Distribution.RutasPreventa (Codigo, IdEmpresa, IdSucursal, Nombre) VALUES (@c, 1, @s, @c) RETURNING IdRutaPreventa", ("@c", ruta), ("@s", idSucursal)));
            // The customer exists twice: a sales row and a distribution row linked to it through
            // IdClienteVentas. Assertions below check that the file moves both rows.
            int idVentas = Convert.ToInt32(Sql("INSERT INTO Sales.Clientes (Codigo, IdEmpresa, IdSucursal, Nombre) VALUES (@c, 1, 1, @c) RETURNING IdCliente", ("@c", cliente)));
            int idCliente = Convert.ToInt32(Sql("INSERT INTO Distribution.Clientes (Codigo, IdEmpresa, IdSucursal, IdClienteVentas) VALUES (@c, 1, 1, @v) RETURNING IdCliente", ("@c", cliente), ("@v", idVentas)));

            // The translator assembly is registered again in every run under a fresh code. The
            // driver created next points to it, and the collection format references that driver
            // through idDriver.
            var ensamblado = new Miratix.Kernel.Custom.EnsambladoFacade().Update(sessionID, new Miratix.Kernel.Custom.EnsambladoInfo
            {
                Code = Codigo("E"), Nombre = "Translator", AssemblyName = "Miratix.Business.Translator", IdCompany = 1, IdBranch = 1
            });
            int idDriver = new DriverFacade().Update(sessionID, new DriverInfo { Code = Codigo("D"), Nombre = "Delimitado", IdEnsamblado = ensamblado.Identity,
                Clase = "Miratix.Business.Translator.FileSystemDriver", IdCompany = 1, IdBranch = 1 }).Identity;
            // The custom assembly must already be registered under this name. The direct (int)
            // cast fails if the query finds no row.
            int idFensaLin = (int)Sql("SELECT IdEnsamblado FROM dbo.Ensamblados WHERE Ensamblado = 'FensaLin.Custom'");
            // The header line is followed by two data rows. The first moves the real customer to
            // the new branch, zone and route with an empty frequency. The second names customer -1
            // with only a branch, and is the row expected to carry the error checked at the end.
            string archivo = "Cliente,Sucursal,Zona,Ruta,Frecuencia\n" + idCliente + "," + sucursal + "," + zona + "," + ruta + ",\n-1," + sucursal + ",,,\n";
            // Each column maps to a field of the same name. orderColumn is 1-based (Cliente 1 …
            // Frecuencia 5), and startRow 2 skips the header line.
            var campos = new JArray(new[] { "Cliente", "Sucursal", "Zona", "Ruta", "Frecuencia" }.Select((c, i) => new JObject { ["name"] = c, ["field"] = c, ["orderColumn"] = i + 1, ["startRow"] = 2 }));
            // The file name must be unique per run: it is sent as the FileName parameter, and the
            // polling below finds the restructure header by it as Nombre.
            string nombre = "Reestructura Onili " + Codigo("") + ".csv";
            // The FileContent parameter is left empty while the file bytes travel as UTF-8 Base64
            // in file.content. The route must answer true, otherwise the test stops here.
            Assert.True((bool)Enviar(client, "api/custom/zalteza/credito/cobranza/update-cobranza-formato", new JObject
            {
                ["transpiler"] = new JObject
                {
                    ["code"] = Codigo("T"), ["customClass"] = "FensaLin.Custom.Distribucion.ReestructuraDistribucionTranslator",
                    ["customEnsamblado"] = new JObject { ["identity"] = idFensaLin, ["assemblyName"] = "FensaLin.Custom" },
                    ["datasetInput"] = new JObject
                    {
                        ["idDriver"] = idDriver, ["fields"] = campos,
                        ["parameters"] = new JArray(new JObject { ["field"] = "FileContent", ["value"] = "" }, new JObject { ["field"] = "Delimiter", ["value"] = "," },
                            new JObject { ["field"] = "FileName", ["value"] = nombre })
                    }
                },
                ["file"] = new JObject { ["originalFileName"] = "reestructura.csv", ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(archivo)) }
            }));

            // Polls for at most 120 rounds of 500 ms, about 60 seconds, stopping once the status
            // is "E". The literal goes on the left because estatus starts as null and stays null
            // while no header row exists.
            object estatus = null;
            for (int i = 0; i < 120 && !"E".Equals(estatus); i++)
            {
                // Sleeping before the first query gives the queue time to pick up the job. The
                // last value read is what the Assert.Equal below reports if the loop runs out.
                System.Threading.Thread.Sleep(500);
                estatus = Sql("SELECT Estatus FROM Distribution.ReestructurasTit WHERE Nombre = @n", ("@n", nombre));
            }
            Assert.Equal("E", estatus);
            // The distribution customer must now point to the new branch and zone, and the linked
            // sales customer to the same branch.
            Assert.Equal(idSucursal, (int)Sql("SELECT IdSucursal FROM Distribution.Clientes WHERE IdCliente = @i", ("@i", idCliente)));
            Assert.Equal(idZona, (int)Sql("SELECT IdCelula FROM Distribution.Clientes WHERE IdCliente = @i", ("@i", idCliente)));
            Assert.Equal(idSucursal, (int)Sql("SELECT IdSucursal FROM Sales.Clientes WHERE IdCliente = @i", ("@i", idVentas)));
            // The route and the zone from the file must be linked exactly once. COUNT is converted
            // through Convert.ToInt64 so the check does not depend on the returned integer type.
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Distribution.RutasPreventaCelulas WHERE IdRutaPreventa = @r AND IdCelula = @z", ("@r", idRuta), ("@z", idZona))));
            // The error for the missing customer is stored on its detail row, which is reached
            // through the header row of this file's name.
            Assert.Equal("El cliente -1 no existe", Sql("SELECT d.ErrorText FROM Distribution.ReestructurasDet d JOIN Distribution.ReestructurasTit t ON t.IdReestructura = d.IdReestructuraTit WHERE t.Nombre = @n AND d.IdCliente = -1", ("@n", nombre)));
        }

        /// <summary>
        /// Fetches the empty template from "create" and overlays the given fields with
        /// JObject.Merge, which replaces matching properties and merges nested objects. It posts
        /// the result to "update" and returns the response. The route must end with a slash because
        /// the action names are appended directly.
        /// </summary>
        private JObject Alta(string ruta, JObject campos)
        {
            var info = (JObject)Leer(client, ruta + "create");
            info.Merge(campos);
            return (JObject)Enviar(client, ruta + "update", info);
        }

        /// <summary>
        /// File payload for certificate uploads: the bytes go Base64 encoded, tagged with owner,
        /// content type and extension.
        /// </summary>
        private static JObject Archivo(byte[] contenido, string extension)
        {
            return new JObject { ["owner"] = "accounting-certificados", ["contentType"] = "binary", ["extension"] = extension, ["content"] = Convert.ToBase64String(contenido) };
        }

        /// <summary>
        /// Sucursal nueva de la empresa 1 que factura (CSD de prueba con su serie en su unidad de negocio, régimen y RFC de la
        /// empresa), con su sucursal de crédito, y la unidad de medida con clave del SAT. Devuelve la sucursal y la unidad.
        /// </summary>
        private (JObject sucursal, int unidad) SucursalQueFactura()
        {
            // After the branch is created, its update response is edited and posted again so the
            // branch gets a postal code. This relies on the response carrying a domicilio object.
            var sucursal = Alta("api/kernel/security/sucursales/", new JObject { ["code"] = Codigo("S"), ["nombre"] = "Dorrivan", ["idCompany"] = 1 });
            sucursal["domicilio"]["codigoPostal"] = "06000";
            Enviar(client, "api/kernel/security/sucursales/update", sucursal);
            int idSucursal = (int)sucursal["identity"];
            // Certificate serial number: a fixed 16-digit prefix plus a random value from 1000 to
            // 9998 (the upper bound of GetInt32 is exclusive), giving 20 digits that differ
            // between runs.
            string numero = "3000100000040000" + RandomNumberGenerator.GetInt32(1000, 9999);
            using RSA llave = RSA.Create(2048);
            var solicitud = new CertificateRequest("CN=EMPRESA DE PRUEBA", llave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 cer = solicitud.Create(solicitud.SubjectName, X509SignatureGenerator.CreateForRSA(llave, RSASignaturePadding.Pkcs1),
                DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1), Encoding.ASCII.GetBytes(numero));
            // The private key is exported as encrypted PKCS#8 (AES-256-CBC, SHA-256, 1000
            // iterations) with the same password sent as passwordPK in the certificate record. A
            // mismatch would leave the host unable to open the key.
            byte[] key = llave.ExportEncryptedPkcs8PrivateKey("12345678a", new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000));
            // The certificate record belongs to the new branch. Its identity feeds the series, and
            // the series feeds the business unit, which is how the branch reaches a certificate.
            JToken certificado = Enviar(client, "api/contabilidad/cfd-certificados/update", new JObject { ["code"] = Codigo("CSD"), ["nombre"] = "CSD",
                ["passwordPK"] = "12345678a", ["idCompany"] = 1, ["idBranch"] = idSucursal, ["certificado"] = Archivo(cer.RawData, "cer"), ["llavePrivada"] = Archivo(key, "key") })["identity"];
            int serie = (int)Enviar(client, "api/contabilidad/cfdseries/update", new JObject { ["code"] = Codigo("S"), ["idCFDCertificado"] = certificado, ["idCompany"] = 1, ["idBranch"] = idSucursal })["identity"];
            // Company 1 is read, given a fiscal regime and taxpayer identity, and saved. The
            // taxpayer code is filled only when the stored one is the empty string, so an existing
            // code is kept.
            var empresa = (JObject)Leer(client, "api/contabilidad/empresas/get-detail-id?itemID=1");
            empresa["idRegimenFiscal"] = 601;
            empresa["contribuyente"]["rfc"] = "EPR010101AB1";
            empresa["contribuyente"]["razonSocial"] = "Empresa de Prueba SA de CV";
            empresa["contribuyente"]["idCompany"] = 1;
            if ((string)empresa["contribuyente"]["code"] == string.Empty)
                empresa["contribuyente"]["code"] = "EMP-EPR010101AB1";
            Enviar(client, "api/contabilidad/empresas/update", empresa);

            // The credit branch reuses the kernel branch's code and is tied to it through
            // idBranch.
            Alta("api/credito/sucursales/", new JObject { ["code"] = sucursal["code"], ["idCompany"] = 1, ["idBranch"] = idSucursal });
            Alta("api/ventas/unidades-negocio/", new JObject { ["code"] = Codigo("U"), ["nombre"] = "Reparto", ["idCFDSerie"] = serie, ["idCompany"] = 1, ["idBranch"] = idSucursal });
            // Fiscal unit category, unit type and unit are chained by identity. The unit is a base
            // unit with factor 1, and its ID is what PedidoDorrivan writes into each line.
            JToken clave = Alta("api/contabilidad/categorias-unidades-medida/", new JObject { ["code"] = Codigo("H"), ["nombre"] = "Pieza", ["idCompany"] = 1 })["identity"];
            JToken tipo = Alta("api/inventario/unidades-medida-tipo/", new JObject { ["code"] = Codigo("T"), ["nombre"] = "Unidad", ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];
            int unidad = (int)Alta("api/inventario/unidades-medida/", new JObject { ["code"] = Codigo("U"), ["nombre"] = "Pieza", ["abreviatura"] = "PZA",
                ["idUnidadMedidaTipo"] = tipo, ["idCategoriaFiscal"] = clave, ["base"] = true, ["factor"] = 1, ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];
            return (sucursal, unidad);
        }

        /// <summary>Pedido a crédito de Dorrivan (10 piezas a 12.50 más IVA) como lo deja en su transacción del día.</summary>
        private static string PedidoDorrivan(string id, string fecha, string cliente, int unidad, string ordenCompra = "")
        {
            // Builds one PT element with a single PD line by plain string concatenation, with no
            // escaping, so the arguments must not contain apostrophes; the random hex codes used
            // here never do. Several tests splice this text or repeat it inside one <P> root.
            return "<PT IdDocumento='" + id + "' Fecha='" + fecha + "' CodigoCliente='" + cliente + "' CondicionesPago='C' OrdenCompra='" + ordenCompra +
                "' FechaOrdenCompra='" + fecha + "' FechaEntrega='" + fecha + "' FechaCobro='" + fecha + "' Preventa='P1' Reparto='R1'>" +
                "<PD CodigoItem='REF600' DescripcionItem='Refresco 600 ml' CantidadPTA='0' CantidadCAR='0' CantidadREC='0' Cantidad='10' PrecioUnitario='12.5'" +
                " PorcDescuento1='0' PorcDescuento2='0' PorcDescuento3='0' PorcDescuento4='0' PorcDescuento5='0' MontoDesc1='0' MontoDesc2='0' MontoDesc3='0'" +
                " MontoDesc4='0' MontoDesc5='0' PorcImpV1='0.16' PorcImpV2='0' MontoImpV1='2' MontoImpV2='0' MontoIEPS='0' PrecioGenerico='0' Litros='6'" +
                " CategoriaFiscal='50202301' IdUnidadMedida_Onili='" + unidad + "' EAN='7501000000001'/></PT>";
        }

        /// <summary>
        /// La transacción del día que deja Dorrivan para la sucursal genera, por la cola (embotelladora), la cuenta por cobrar
        /// facturada del pedido: 10 piezas a 12.50 más IVA (los Id fijos del código: IVA 2 y peso 100, sembrado); la transacción queda
        /// procesada y el pedido ligado con su cuenta por cobrar y su comprobante. Un segundo pedido de un cliente que no está
        /// en Onili queda con su error y no detiene al primero; dado de alta el cliente, JobGenerarPedido genera ese pedido, y
        /// JobTimbrarPedido vuelve a timbrar los del día.
        /// </summary>
        [Fact]
        public void Dorrivan_TransaccionDelDiaGeneraLaCuentaPorCobrarFacturada()
        {
            // The branch with certificate, series and unit is shared by the three tests that stamp
            // or collect orders.
            var (sucursal, unidad) = SucursalQueFactura();
            // The IVA row has a fixed ID, so it is inserted only when missing. The other tests
            // repeat the same insert and rely on the same ON CONFLICT DO NOTHING.
            Sql("INSERT INTO Accounting.Impuestos (IdImpuesto, Codigo, IdEmpresa, IdSucursal, Nombre, ValorFijo, Factor, Traslado) VALUES (2, 'IVA-2', 1, 2, 'IVA', 0.16, 'Tasa', @t) ON CONFLICT DO NOTHING", ("@t", true));
            // Local function that registers a customer with a debtor and 7 credit days in the new
            // branch. Called once now and again later for the second customer.
            void Cliente(string codigo) => Alta("api/ventas/clientes/", new JObject { ["code"] = codigo, ["nombre"] = "Abarrotes", ["idCompany"] = 1,
                ["idBranch"] = sucursal["identity"], ["deudor"] = new JObject { ["code"] = codigo, ["nombre"] = "Abarrotes", ["diasCredito"] = 7 } });
            // Only the first customer is created before the job runs, so the second order refers
            // to a customer that does not exist yet.
            string cliente = Codigo("C"), nuevo = Codigo("C");
            Cliente(cliente);

            // Codigo("") returns exactly 8 upper-case hex characters, so Substring(0, 8) keeps all
            // of it. Each order ID is "0001", eight random characters and a suffix that tells the
            // two orders apart.
            string hoy = DateTime.Today.ToString("yyyy-MM-dd"), pedido = "0001" + Codigo("").Substring(0, 8) + "01", otro = "0001" + Codigo("").Substring(0, 8) + "02";
            // One transaction row holds both orders inside a <P> root. It is keyed by branch code,
            // today's collection date and origin, and its ID is kept to check its status after the
            // job.
            int transaccion = Convert.ToInt32(Sql("INSERT INTO Sales.PedidosTransacciones (Sucursal, FechaCobro, Origen, Tipo, Transaccion) VALUES (@s, @f, 'DorrivanZalteza', 'A', @x) RETURNING IdPedidoTransaccion",
                ("@s", (string)sucursal["code"]), ("@f", DateTime.Today), ("@x", "<P>" + PedidoDorrivan(pedido, hoy, cliente, unidad, "OC-1") + PedidoDorrivan(otro, hoy, nuevo, unidad, "OC-1") + "</P>")));

            // Ejecutar enqueues the job and waits for it. Completo then fails with the job's error
            // message unless the job completed.
            Completo(Ejecutar(client, "DORRIVAN_GENERAR_EMBOTELLADORA", new JObject { ["idEmpresa"] = 1, ["fecha"] = hoy, ["regenerar"] = false,
                ["origen"] = "DorrivanZalteza", ["imprimir"] = false }.ToString()));

            // The transaction must be marked "P" after the job, even though its second order
            // failed.
            Assert.Equal("P", Sql("SELECT Estatus FROM Sales.PedidosTransacciones WHERE IdPedidoTransaccion = @t", ("@t", transaccion)));
            string cxc = (string)Sql("SELECT IdCuentaPorCobrar FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", pedido));
            // When no receivable was linked, the failure message shows the error stored on the
            // order row.
            Assert.False(string.IsNullOrEmpty(cxc), (string)Sql("SELECT Error FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", pedido)));
            JToken cuenta = Leer(client, "api/credito/cuentas-por-cobrar-tit/get-detail?documentID=" + cxc);
            // 145 is 10 × 12.50 = 125 plus 16% IVA of 20.
            Assert.Equal(145m, (decimal)cuenta["total"]);
            Assert.Equal(pedido, (string)cuenta["idDocumentoRef"]);
            Assert.Equal((string)cuenta["idComprobanteTit"], Sql("SELECT IdComprobante FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", pedido)));
            // The second order keeps its own error while the first succeeded, so one failing order
            // did not stop the batch.
            Assert.Contains("no fue encontrado en Onili", (string)Sql("SELECT Error FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", otro)));

            // Dado de alta su cliente, el segundo pedido se genera solo (su transacción reducida a él); el timbrado de los
            // pedidos del día deja en cada uno lo que contestó el timbrado (timbrado, o el error si la empresa no tiene PAC).
            Cliente(nuevo);
            // The single-order job takes an array of orders. Here it holds one element, the order
            // that failed before, now that its customer exists.
            Completo(Ejecutar(client, "DORRIVAN_GENERAR_PEDIDO", new JObject { ["Origen"] = "DorrivanZalteza", ["Pedidos"] = new JArray(new JObject {
                ["IdPedidoTit"] = otro, ["Fecha"] = hoy, ["codigoSucursal"] = sucursal["code"], ["idSucursal"] = sucursal["identity"], ["regenerar"] = false }) }.ToString()));
            // ExecuteScalar returns DBNull.Value for a NULL column, so this checks that a receipt
            // ID was written.
            Assert.NotEqual(DBNull.Value, Sql("SELECT IdComprobante FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", otro)));
            // The first order's error is cleared so that whatever the stamping job leaves there
            // afterwards is its own answer.
            Sql("UPDATE Sales.PedidosDorrivan SET Error = '' WHERE IdPedidoTit = @p", ("@p", pedido));
            Completo(Ejecutar(client, "DORRIVAN_TIMBRAR_PEDIDO", new JObject { ["idSucursal"] = sucursal["identity"], ["sucursal"] = sucursal["code"],
                ["fecha"] = hoy, ["origen"] = "DorrivanZalteza", ["imprimir"] = false }.ToString()));
            string error = (string)Sql("SELECT Error FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", pedido));
            // The stamping job passes if the order is flagged as stamped or its error mentions
            // "PACs". The error text is the failure message.
            Assert.True((bool)Sql("SELECT Timbrado FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", pedido)) || error.Contains("PACs"), error);
        }

        /// <summary>
        /// Importar los saldos de Dorrivan (empresa 1, DorrivanZalteza): el pedido a crédito que Dorrivan dejó para un cliente de
        /// una sucursal nueva de la empresa (su id no es el de la empresa), sin abonos, queda como cuenta por cobrar aplicada de
        /// su deudor por su total (10 piezas a 12.50 más IVA), en un renglón con el pedido como documento de referencia;
        /// importar otra vez no la repite. Puesta en la lista de
        /// recálculo, el recálculo rehace su detalle con el renglón del pedido, conserva el total y el estatus y la marca, y
        /// contesta bien aunque la transacción de Dorrivan traiga el pedido dos veces (la cuenta se confirma con el primero).
        /// </summary>
        [Fact]
        public void Dorrivan_ImportarSaldosDejaLaCuentaPorCobrarDelPedidoACredito()
        {
            Sql("INSERT INTO Accounting.Impuestos (IdImpuesto, Codigo, IdEmpresa, IdSucursal, Nombre, ValorFijo, Factor, Traslado) VALUES (2, 'IVA-2', 1, 2, 'IVA', 0.16, 'Tasa', @t) ON CONFLICT DO NOTHING", ("@t", true));
            // Two currency rows with ID 100 that differ only in the branch column. Each string
            // supplies the first four values and the name and decimals are appended; each row is
            // skipped if it already exists.
            foreach (string divisa in new[] { "100, 'MXN', 1, 0", "100, 'MXN', 1, 100" })
                Sql("INSERT INTO Accounting.Divisas (IdDivisa, Codigo, IdEmpresa, IdSucursal, Nombre, Decimales) VALUES (" + divisa + ", 'Peso mexicano', 2) ON CONFLICT DO NOTHING");
            int idSucursal = (int)Alta("api/kernel/security/sucursales/", new JObject { ["code"] = Codigo("S"), ["nombre"] = "Dorrivan", ["idCompany"] = 1 })["identity"];
            // The accounting view of the new branch is read and saved back unchanged. The code it
            // returns identifies the branch in the transaction row and the credit branch.
            var contable = (JObject)Leer(client, "api/contabilidad/sucursales/get-detail-id?itemID=" + idSucursal);
            string sucursal = (string)Enviar(client, "api/contabilidad/sucursales/update", contable)["code"];
            Alta("api/credito/sucursales/", new JObject { ["code"] = sucursal, ["idCompany"] = 1, ["idBranch"] = idSucursal });
            string cliente = Codigo("C");
            int idVentas = (int)Alta("api/ventas/clientes/", new JObject { ["code"] = cliente, ["nombre"] = "Abarrotes", ["idCompany"] = 1, ["idBranch"] = idSucursal,
                ["deudor"] = new JObject { ["code"] = cliente, ["nombre"] = "Abarrotes" } })["identity"];
            // A distribution customer linked to the sales customer is inserted by SQL, since no
            // route writes it.
            Sql("INSERT INTO Distribution.Clientes (Codigo, IdEmpresa, IdSucursal, IdClienteVentas) VALUES (@c, 1, @s, @v)", ("@c", cliente), ("@s", idSucursal), ("@v", idVentas));
            JToken tipo = Alta("api/inventario/unidades-medida-tipo/", new JObject { ["code"] = Codigo("T"), ["nombre"] = "Unidad", ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];
            // This unit has no fiscal category, unlike the one made by SucursalQueFactura.
            int unidad = (int)Alta("api/inventario/unidades-medida/", new JObject { ["code"] = Codigo("U"), ["nombre"] = "Pieza", ["abreviatura"] = "PZA",
                ["idUnidadMedidaTipo"] = tipo, ["base"] = true, ["factor"] = 1, ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];

            string hoy = DateTime.Today.ToString("yyyy-MM-dd"), pedido = "0001" + Codigo("").Substring(0, 8) + "03";
            // Type 'N' and an empty purchase order (the default argument), for the order to import
            // as a balance.
            Sql("INSERT INTO Sales.PedidosTransacciones (Sucursal, FechaCobro, Origen, Tipo, Transaccion) VALUES (@s, @f, 'DorrivanZalteza', 'N', @x)",
                ("@s", sucursal), ("@f", DateTime.Today), ("@x", "<P>" + PedidoDorrivan(pedido, hoy, cliente, unidad) + "</P>"));

            const string Ruta = "api/custom/zalteza/credito/cuentasPorCobrar/";
            // The import is called twice in a row. The count below must still be 1, so the second
            // call must not create another receivable for the same order.
            Leer(client, Ruta + "importar-saldos?IdEmpresa=1");
            Leer(client, Ruta + "importar-saldos?IdEmpresa=1");

            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Credit.CuentasPorCobrarTit WHERE IdDocumentoRef = @p", ("@p", pedido))));
            JToken cuenta = Leer(client, "api/credito/cuentas-por-cobrar-tit/get-detail?documentID=" + Sql("SELECT IdCuentaPorCobrarTit FROM Credit.CuentasPorCobrarTit WHERE IdDocumentoRef = @p", ("@p", pedido)));
            Assert.Equal(145m, (decimal)cuenta["total"]);
            Assert.Equal(145m, (decimal)cuenta["saldo"]);
            Assert.Equal(2, (int)cuenta["status"]);
            // Right after import the receivable has a single line with quantity 1 rather than the
            // order's 10 units; the recalculation later replaces it.
            Assert.Equal(1m, (decimal)cuenta["details"].Single()["cantidad"]);

            string id = (string)cuenta["identity"];
            // INSERT…SELECT copies the receivable's current header values into the recalculation
            // list, which is what the recalculation route processes.
            Sql("INSERT INTO Credit.CuentasPorCobrarTitRecalculos (IdCuentaPorCobrarTit, IdDocumentoRef, FechaDocumentoRef, Total, Saldo, IdStatus, IdWorkflowStep) " +
                "SELECT IdCuentaPorCobrarTit, IdDocumentoRef, FechaDocumentoRef, Total, Saldo, IdStatus, IdWorkflowStep FROM Credit.CuentasPorCobrarTit WHERE IdCuentaPorCobrarTit = @i", ("@i", id));
            // The transaction is rewritten to contain the same order twice, so the recalculation
            // has to cope with a duplicated order.
            Sql("UPDATE Sales.PedidosTransacciones SET Transaccion = @x WHERE Sucursal = @s", ("@s", sucursal), ("@x", "<P>" + PedidoDorrivan(pedido, hoy, cliente, unidad) + PedidoDorrivan(pedido, hoy, cliente, unidad) + "</P>"));
            // Enviar sends "{}" when the body is null, so the route receives an empty JSON object.
            Enviar(client, Ruta + "importar-saldos-recalcular?idEmpresa=1", null);
            Assert.True((bool)Sql("SELECT Reprocesado FROM Credit.CuentasPorCobrarTitRecalculos WHERE IdCuentaPorCobrarTit = @i", ("@i", id)));
            cuenta = Leer(client, "api/credito/cuentas-por-cobrar-tit/get-detail?documentID=" + id);
            Assert.Equal(145m, (decimal)cuenta["total"]);
            Assert.Equal(2, (int)cuenta["status"]);
            JToken renglon = cuenta["details"].Single();
            // After recalculation the line carries the order's real quantity and description,
            // while total and status match the imported values.
            Assert.Equal(10m, (decimal)renglon["cantidad"]);
            Assert.Equal("Refresco 600 ml", (string)renglon["descripcionConcepto"]);
        }

        /// <summary>
        /// Descuento de importe fijo (1.50) del pedido completo de Dorrivan, cuyo primer renglón trae descuento propio: el
        /// segundo, sin descuento propio y con IEPS, lleva el descuento del pedido y sus bases de IVA sobre IEPS (el monto del
        /// IEPS) y de IEPS (sus litros), en la cuenta por cobrar que genera la cola y en la que rehace el recálculo. En el
        /// recálculo, la cuenta anterior de la lista, cuyo pedido Dorrivan no tiene, se salta sin detener a las demás.
        /// </summary>
        [Fact]
        public void Dorrivan_DescuentoDelPedidoVaEnCadaRenglonSinDescuentoPropio_ConSusBasesDeIeps()
        {
            var (sucursal, unidad) = SucursalQueFactura();
            // Three tax rows are seeded: IVA under IDs 2 and 21 and an IEPS 'Cuota' row under ID
            // 17, each skipped if already present.
            Sql("INSERT INTO Accounting.Impuestos (IdImpuesto, Codigo, IdEmpresa, IdSucursal, Nombre, ValorFijo, Factor, Traslado) VALUES (2, 'IVA-2', 1, 2, 'IVA', 0.16, 'Tasa', @t), " +
                "(21, 'IVA-21', 1, 2, 'IVA', 0.16, 'Tasa', @t), (17, 'IEPS-17', 1, 2, 'IEPS', 0, 'Cuota', @t) ON CONFLICT DO NOTHING", ("@t", true));
            string cliente = Codigo("C"), hoy = DateTime.Today.ToString("yyyy-MM-dd"), pedido = "0001" + Codigo("").Substring(0, 8) + "04", otro = "0001" + Codigo("").Substring(0, 8) + "05";
            Alta("api/ventas/clientes/", new JObject { ["code"] = cliente, ["nombre"] = "Abarrotes", ["idCompany"] = 1, ["idBranch"] = sucursal["identity"],
                ["deudor"] = new JObject { ["code"] = cliente, ["nombre"] = "Abarrotes", ["diasCredito"] = 7 } });
            // Cuts out the PD element: it starts at "<PD" and its length runs up to "</PT>", which
            // works because the generated order has exactly one line.
            string xml = PedidoDorrivan(pedido, hoy, cliente, unidad), renglon = xml.Substring(xml.IndexOf("<PD"), xml.IndexOf("</PT>") - xml.IndexOf("<PD"));
            // That single line becomes two. The first keeps REF600 with its own discount of 1. The
            // copy becomes REF2L with no discount and an IEPS amount of 2, and it keeps
            // Litros='6'.
            xml = xml.Replace(renglon, renglon.Replace("MontoDesc1='0'", "MontoDesc1='1'") + renglon.Replace("REF600", "REF2L").Replace("MontoIEPS='0'", "MontoIEPS='2'"));
            // The transaction carries the edited order plus a plain second order, which later
            // supplies a receivable for the recalculation list.
            Sql("INSERT INTO Sales.PedidosTransacciones (Sucursal, FechaCobro, Origen, Tipo, Transaccion) VALUES (@s, @f, 'DorrivanZalteza', 'N', @x)",
                ("@s", (string)sucursal["code"]), ("@f", DateTime.Today), ("@x", "<P>" + xml + PedidoDorrivan(otro, hoy, cliente, unidad) + "</P>"));
            // A fixed-amount order discount of 1.5 (Porcentaje false) is attached to the first
            // order only.
            Sql("INSERT INTO Sales.PedidosDorrivanDescuentos (IdPedidoTit, FechaPedido, Origen, Cantidad, Porcentaje) VALUES (@p, @f, 'DorrivanZalteza', 1.5, @b)",
                ("@p", pedido), ("@f", DateTime.Today), ("@b", false));
            Completo(Ejecutar(client, "DORRIVAN_GENERAR_PEDIDO", new JObject { ["Origen"] = "DorrivanZalteza", ["Pedidos"] = new JArray(new[] { pedido, otro }.Select(p => new JObject {
                ["IdPedidoTit"] = p, ["Fecha"] = hoy, ["codigoSucursal"] = sucursal["code"], ["idSucursal"] = sucursal["identity"], ["regenerar"] = false })) }.ToString()));
            string cxc = (string)Sql("SELECT IdCuentaPorCobrar FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", pedido));

            // Local check run twice, after generation and after recalculation. REF600 keeps its
            // own discount of 1. REF2L gets the order's 1.5, an IVA_IEPS base of 2 (its IEPS
            // amount) and an IEPS base of 6 (its liters).
            void ConDescuentoEIeps()
            {
                JToken renglones = Leer(client, "api/credito/cuentas-por-cobrar-tit/get-detail?documentID=" + cxc)["details"];
                Assert.Equal(1m, (decimal)renglones.Single(d => (string)d["codigoConcepto"] == "REF600")["descuentos"]["descuento1"]);
                JToken ieps = renglones.Single(d => (string)d["codigoConcepto"] == "REF2L");
                Assert.Equal(1.5m, (decimal)ieps["descuentos"]["descuento1"]);
                Assert.Equal(2m, (decimal)ieps["impuestos"].Single(i => (string)i["clasificacion"] == "IVA_IEPS")["base"]);
                Assert.Equal(6m, (decimal)ieps["impuestos"].Single(i => (string)i["clasificacion"] == "IEPS")["base"]);
            }
            ConDescuentoEIeps();

            string sinPedido = (string)Sql("SELECT IdCuentaPorCobrar FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", otro));
            // The second order's receivable is listed first under a fresh "0007" reference and an
            // old date that match no stored order. The edited order's receivable follows with its
            // real reference. The route must skip the first and still reprocess the second.
            foreach (var (cuenta, referencia, fecha) in new[] { (sinPedido, "0007" + Codigo("").Substring(0, 8) + "01", new DateTime(2000, 1, 1)), (cxc, pedido, DateTime.Today) })
                Sql("INSERT INTO Credit.CuentasPorCobrarTitRecalculos (IdCuentaPorCobrarTit, IdDocumentoRef, FechaDocumentoRef, Total, Saldo, IdStatus, IdWorkflowStep) " +
                    "SELECT IdCuentaPorCobrarTit, @r, @f, Total, Saldo, IdStatus, IdWorkflowStep FROM Credit.CuentasPorCobrarTit WHERE IdCuentaPorCobrarTit = @i", ("@r", referencia), ("@f", fecha), ("@i", cuenta));
            Enviar(client, "api/custom/zalteza/credito/cuentasPorCobrar/importar-saldos-recalcular?idEmpresa=1", null);
            Assert.True((bool)Sql("SELECT Reprocesado FROM Credit.CuentasPorCobrarTitRecalculos WHERE IdCuentaPorCobrarTit = @i", ("@i", cxc)));
            ConDescuentoEIeps();
        }

        /// <summary>
        /// Desglosar los abonos de la Refresquera: dos pedidos a crédito del 15 de junio de 2017 generados por la cola, el primero
        /// con una cobranza aplicada de 50. Con dos abonos (30 y 20) del pedido en el estado de cuenta de Dorrivan (que Dorrivan
        /// llena), la acción contesta true: el detalle de la cuenta por cobrar se rehace sólo con el renglón del pedido, la cobranza
        /// anterior queda cancelada y quedan dos cobranzas aplicadas por esos importes.
        /// </summary>
        [Fact]
        public void Dorrivan_DesglosarAbonosRehaceLasCobranzasConLosAbonosDeDorrivan()
        {
            var (sucursal, unidad) = SucursalQueFactura();
            Sql("INSERT INTO Accounting.Impuestos (IdImpuesto, Codigo, IdEmpresa, IdSucursal, Nombre, ValorFijo, Factor, Traslado) VALUES (2, 'IVA-2', 1, 2, 'IVA', 0.16, 'Tasa', @t) ON CONFLICT DO NOTHING", ("@t", true));
            // A fixed past date serves as both the order date and the transaction's collection
            // date. Fresh "0008" order IDs keep these orders apart from the other tests'.
            string cliente = Codigo("C"), fecha = "2017-06-15", pedido = "0008" + Codigo("").Substring(0, 8) + "01", otro = "0008" + Codigo("").Substring(0, 8) + "02";
            Alta("api/ventas/clientes/", new JObject { ["code"] = cliente, ["nombre"] = "Abarrotes", ["idCompany"] = 1, ["idBranch"] = sucursal["identity"],
                ["deudor"] = new JObject { ["code"] = cliente, ["nombre"] = "Abarrotes", ["diasCredito"] = 7 } });
            // The inner Alta runs first, and the identity of its base payment method becomes
            // idFormaPagoBase of the credit payment method coded "01".
            Alta("api/credito/formaspago/", new JObject { ["code"] = "01", ["nombre"] = "Efectivo", ["idCompany"] = 1, ["idBranch"] = sucursal["identity"], ["idFormaPagoBase"] =
                Alta("api/contabilidad/formas-pago/", new JObject { ["code"] = Codigo("F"), ["nombre"] = "Efectivo", ["idCompany"] = 1, ["idBranch"] = sucursal["identity"] })["identity"] });
            int caja = (int)Alta("api/credito/cajas/", new JObject { ["code"] = Codigo("K"), ["nombre"] = "Caja", ["idCompany"] = 1, ["idBranch"] = sucursal["identity"] })["identity"];
            // The new cash box is opened and then set as the credit branch's default box, which
            // the payment step below uses for this branch.
            Leer(client, "api/credito/cajas/abrir?idCaja=" + caja + "&idCajero=2&idTurno=1");
            var credito = (JObject)Leer(client, "api/credito/sucursales/get-detail-id?itemID=" + sucursal["identity"]);
            credito["idCajaPredeterminada"] = caja;
            Enviar(client, "api/credito/sucursales/update", credito);
            Sql("INSERT INTO Sales.PedidosTransacciones (Sucursal, FechaCobro, Origen, Tipo, Transaccion) VALUES (@s, @f, 'DorrivanRefresquera', 'N', @x)",
                ("@s", (string)sucursal["code"]), ("@f", DateTime.Parse(fecha)), ("@x", "<P>" + PedidoDorrivan(pedido, fecha, cliente, unidad) + PedidoDorrivan(otro, fecha, cliente, unidad) + "</P>"));
            Completo(Ejecutar(client, "DORRIVAN_GENERAR_PEDIDO", new JObject { ["Origen"] = "DorrivanRefresquera", ["Pedidos"] = new JArray(new[] { pedido, otro }.Select(p => new JObject {
                ["IdPedidoTit"] = p, ["Fecha"] = fecha, ["codigoSucursal"] = sucursal["code"], ["idSucursal"] = sucursal["identity"], ["regenerar"] = false })) }.ToString()));
            string cxc = (string)Sql("SELECT IdCuentaPorCobrar FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", pedido));

            const string Ruta = "api/custom/zalteza/credito/cuentasPorCobrar/";
            // Records a payment of 50 against the first order's receivable, dated after the order;
            // the route must answer true.
            Assert.True((bool)Enviar(client, Ruta + "generar-abono?idSucursal=" + sucursal["identity"] + "&codigoSucursal=" + sucursal["code"] + "&idPedidoTit=" + pedido +
                "&fechaPedido=" + fecha + "&origen=DorrivanRefresquera&abono=50&fechaAbono=2017-06-20&idCuentaPorCobrarTit=" + cxc, null));
            // ExecuteScalar returns the first matching row. This keeps the one applied collection
            // so its cancellation can be checked at the end.
            string anterior = (string)Sql("SELECT IdCobranzaTit FROM Credit.CobranzasTit WHERE IdCuentaPorCobrarTit = @c AND IdStatus = 2", ("@c", cxc));
            // The table function must list both generated orders before the breakdown runs.
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Credit.fxCobranzasRefresqueraEnero2018() WHERE IdPedidoTit IN (@p, @o)", ("@p", pedido), ("@o", otro))));

            // Concept 1 with afectador 'A' is seeded if missing. The two statement rows of 30 and
            // 20 reference the first order under that concept.
            Sql("INSERT INTO dorrivan_credit.Conceptos (IdConcepto, Afectador) VALUES (1, 'A') ON CONFLICT DO NOTHING");
            foreach (int importe in new[] { 30, 20 })
                Sql("INSERT INTO dorrivan_credit.EstadosCuenta (IdConcepto, IdReferencia, Importe, Fecha) VALUES (1, @p, @i, '2017-07-01')", ("@p", pedido), ("@i", importe));

            Assert.True((bool)Enviar(client, Ruta + "desglosar-abonos", null));

            JToken cuenta = Leer(client, "api/credito/cuentas-por-cobrar-tit/get-detail?documentID=" + cxc);
            Assert.Equal("Importacion de Saldo[Recalculado]", (string)cuenta["ordenCompra"]);
            Assert.Equal("Refresco 600 ml", (string)cuenta["details"].Single()["descripcionConcepto"]);
            Assert.Equal(0, Convert.ToInt32(Sql("SELECT IdStatus FROM Credit.CobranzasTit WHERE IdCobranzaTit = @c", ("@c", anterior))));
            // string_agg joins the totals of the applied collections in ascending order as text.
            // The expected "20.0000,30.0000" depends on the column keeping four decimals.
            Assert.Equal("20.0000,30.0000", Sql("SELECT string_agg(Total::text, ',' ORDER BY Total) FROM Credit.CobranzasTit WHERE IdCuentaPorCobrarTit = @c AND IdStatus = 2", ("@c", cxc)));
            // The balance is 145 − 30 − 20 = 95; the cancelled payment of 50 no longer counts.
            Assert.Equal(95m, (decimal)cuenta["saldo"]);
        }

        /// <summary>
        /// Formatos de cobranza por la cola, sobre tres cuentas por cobrar de 145 (pedidos de Dorrivan generados por la cola, con
        /// su comprobante timbrado para el RFC del formato). Chedraui: 30 de crédito ("COBRO PORTAL"); el primer folio se paga
        /// con 200, más que su saldo, y queda con su error; el crédito pasa entero al siguiente, que se abona por 115. SAP: el
        /// documento con su descuento (-20) antes de su importe (145) se abona por 125.
        /// </summary>
        [Fact]
        public void Cobranza_ChedrauiYSapAbonanConElDescuentoDelFolio()
        {
            var (sucursal, unidad) = SucursalQueFactura();
            Sql("INSERT INTO Accounting.Impuestos (IdImpuesto, Codigo, IdEmpresa, IdSucursal, Nombre, ValorFijo, Factor, Traslado) VALUES (2, 'IVA-2', 1, 2, 'IVA', 0.16, 'Tasa', @t) ON CONFLICT DO NOTHING", ("@t", true));
            // The receiver RFC gets six random digits so the format's RfcReceptor parameter
            // matches only this run's receipts.
            string cliente = Codigo("C"), fecha = DateTime.Today.ToString("yyyy-MM-dd"), rfc = "CHE" + RandomNumberGenerator.GetInt32(100000, 999999) + "AB1";
            Alta("api/ventas/clientes/", new JObject { ["code"] = cliente, ["nombre"] = "Tiendas", ["idCompany"] = 1, ["idBranch"] = sucursal["identity"],
                ["deudor"] = new JObject { ["code"] = cliente, ["nombre"] = "Tiendas", ["diasCredito"] = 7 } });
            int caja = (int)Alta("api/credito/cajas/", new JObject { ["code"] = Codigo("K"), ["nombre"] = "Caja", ["idCompany"] = 1, ["idBranch"] = sucursal["identity"] })["identity"];
            Leer(client, "api/credito/cajas/abrir?idCaja=" + caja + "&idCajero=2&idTurno=1");
            var credito = (JObject)Leer(client, "api/credito/sucursales/get-detail-id?itemID=" + sucursal["identity"]);
            credito["idCajaPredeterminada"] = caja;
            Enviar(client, "api/credito/sucursales/update", credito);
            // Three order IDs: "0009", eight random characters, and "01", "02" or "03".
            string[] pedidos = Enumerable.Range(1, 3).Select(i => "0009" + Codigo("").Substring(0, 8) + "0" + i).ToArray();
            Sql("INSERT INTO Sales.PedidosTransacciones (Sucursal, FechaCobro, Origen, Tipo, Transaccion) VALUES (@s, @f, 'DorrivanRefresquera', 'N', @x)",
                ("@s", (string)sucursal["code"]), ("@f", DateTime.Today), ("@x", "<P>" + string.Concat(pedidos.Select(p => PedidoDorrivan(p, fecha, cliente, unidad))) + "</P>"));
            Completo(Ejecutar(client, "DORRIVAN_GENERAR_PEDIDO", new JObject { ["Origen"] = "DorrivanRefresquera", ["Pedidos"] = new JArray(pedidos.Select(p => new JObject {
                ["IdPedidoTit"] = p, ["Fecha"] = fecha, ["codigoSucursal"] = sucursal["code"], ["idSucursal"] = sucursal["identity"], ["regenerar"] = false })) }.ToString()));
            // For each order, the receipt gets a random upper-case UUID and this run's receiver
            // RFC. The code collects the receivable ID, the folio as series and number joined, and
            // the receipt date as yyyyMMdd, which is how the CSV files refer to each document.
            var cuentas = pedidos.Select(p =>
            {
                string comprobante = (string)Sql("SELECT IdComprobante FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", p));
                Sql("UPDATE Accounting.Comprobantes SET UUID = @u, RFCReceptor = @r WHERE IdComprobante = @c", ("@u", Guid.NewGuid().ToString().ToUpperInvariant()), ("@r", rfc), ("@c", comprobante));
                return (cxc: (string)Sql("SELECT IdCuentaPorCobrar FROM Sales.PedidosDorrivan WHERE IdPedidoTit = @p", ("@p", p)),
                    folio: (string)Sql("SELECT Serie || CAST(Folio AS varchar) FROM Accounting.Comprobantes WHERE IdComprobante = @c", ("@c", comprobante)),
                    fecha: ((DateTime)Sql("SELECT CAST(FechaComprobante AS date) FROM Accounting.Comprobantes WHERE IdComprobante = @c", ("@c", comprobante))).ToString("yyyyMMdd"));
            }).ToArray();

            var ensamblado = new Miratix.Kernel.Custom.EnsambladoFacade().Update(sessionID, new Miratix.Kernel.Custom.EnsambladoInfo
            {
                Code = Codigo("E"), Nombre = "Translator", AssemblyName = "Miratix.Business.Translator", IdCompany = 1, IdBranch = 1
            });
            int idDriver = new DriverFacade().Update(sessionID, new DriverInfo { Code = Codigo("D"), Nombre = "Delimitado", IdEnsamblado = ensamblado.Identity,
                Clase = "Miratix.Business.Translator.FileSystemDriver", IdCompany = 1, IdBranch = 1 }).Identity;
            int idFensaLin = (int)Sql("SELECT IdEnsamblado FROM dbo.Ensamblados WHERE Ensamblado = 'FensaLin.Custom'");
            // Sum of the collection detail amounts for a receivable; COALESCE turns "no rows" into
            // 0.
            decimal Abono(string cxc) => Convert.ToDecimal(Sql("SELECT COALESCE(SUM(Importe), 0) FROM Credit.CobranzasDet WHERE IdCuentaPorCobrarTit = @c", ("@c", cxc)));
            // Uploads a CSV as a collection format with the given custom class and columns, adding
            // RfcReceptor and IdSucursal to the driver parameters. It then finds the queued job
            // whose Referencia ends with the unique file name and waits for it through Trabajo.
            JObject Transpilar(string clase, string[] columnas, string archivo)
            {
                string nombre = Codigo("F") + ".csv";
                Assert.True((bool)Enviar(client, "api/custom/zalteza/credito/cobranza/update-cobranza-formato", new JObject
                {
                    ["transpiler"] = new JObject
                    {
                        ["code"] = Codigo("T"), ["customClass"] = clase,
                        ["customEnsamblado"] = new JObject { ["identity"] = idFensaLin, ["assemblyName"] = "FensaLin.Custom" },
                        ["datasetInput"] = new JObject
                        {
                            ["idDriver"] = idDriver,
                            ["fields"] = new JArray(columnas.Select((c, i) => new JObject { ["name"] = c, ["field"] = c, ["orderColumn"] = i + 1, ["startRow"] = 2 })),
                            ["parameters"] = new JArray(new JObject { ["field"] = "FileContent", ["value"] = "" }, new JObject { ["field"] = "Delimiter", ["value"] = "," },
                                new JObject { ["field"] = "FileName", ["value"] = nombre }, new JObject { ["field"] = "RfcReceptor", ["value"] = rfc },
                                new JObject { ["field"] = "IdSucursal", ["value"] = sucursal["identity"].ToString() })
                        }
                    },
                    ["file"] = new JObject { ["originalFileName"] = nombre, ["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(archivo)) }
                }));
                // LIKE with a leading % matches a Referencia that ends with the file name;
                // ExecuteScalar takes the first matching row.
                int id = Convert.ToInt32(Sql("SELECT IdJobQueue FROM dbo.JobQueue WHERE Referencia LIKE @n", ("@n", "%" + nombre)));
                return Trabajo(client, id);
            }

            // First file: a credit of −30, then folio 0 paid 200 against a balance of 145, then
            // folio 1 paid 145. Expected: nothing applied to folio 0, and 145 − 30 = 115 applied
            // to folio 1.
            Completo(Transpilar("FensaLin.Custom.Credito.CobranzaChedraui", new[] { "Factura.", "Tipo Mov.", "Importe." },
                "Factura.,Tipo Mov.,Importe.\nCOBRO PORTAL,NC,-30\n" + cuentas[0].folio + ",VF,200\n" + cuentas[1].folio + ",VF,145\n"));
            Assert.Equal(0m, Abono(cuentas[0].cxc));
            Assert.Equal(115m, Abono(cuentas[1].cxc));

            // Second file: the same folio twice, −20 then 145, expected to apply 145 − 20 = 125.
            Completo(Transpilar("FensaLin.Custom.Credito.CobranzaSAP", new[] { "No DOCUMENTO", "FECHA DEL DOC", "IMPORTE NETO" },
                "No DOCUMENTO,FECHA DEL DOC,IMPORTE NETO\n" + cuentas[2].folio + "," + cuentas[2].fecha + ",-20\n" + cuentas[2].folio + "," + cuentas[2].fecha + ",145\n"));
            Assert.Equal(125m, Abono(cuentas[2].cxc));
        }

        /// <summary>
        /// Las transferencias enviadas en días anteriores se reciben solas (lo recibido es lo enviado) y quedan anotadas; la
        /// enviada hoy sigue en tránsito.
        /// </summary>
        [Fact]
        public void RecibirTransferencias_RecibeLasEnviadasDeDiasAnteriores()
        {
            string vieja = Codigo("T"), nueva = Codigo("T");
            // Two transfers: one sent two days ago and one sent today. Both have status 2 and
            // branch 1 as both origin and destination, with a detail line of 5 units sent.
            foreach (var (id, dias) in new[] { (vieja, -2), (nueva, 0) })
            {
                Sql("INSERT INTO Inventory.TransferenciasTit (IdTransferenciaTit, FechaSys, IdSucursal, IdStatus, FechaEnvio, IdSucursalDestino) VALUES (@i, @f, 1, 2, @e, 1)",
                    ("@i", id), ("@f", DateTime.Today.AddDays(dias)), ("@e", DateTime.Now.AddDays(dias)));
                Sql("INSERT INTO Inventory.TransferenciasDet (IdTransferenciaTit, FechaSys, IdArticuloStock, CantidadEnviada) VALUES (@i, @f, 1, 5)", ("@i", id), ("@f", DateTime.Today));
            }

            Completo(Ejecutar(client, "DORRIVAN_RECIBIR_TRANSFERENCIAS", ""));

            // The old transfer must have received exactly what was sent and changed status, and a
            // row must exist in the automatic-receipt log.
            Assert.Equal(5m, (decimal)Sql("SELECT CantidadRecibida FROM Inventory.TransferenciasDet WHERE IdTransferenciaTit = @i", ("@i", vieja)));
            Assert.Equal(21, (int)Sql("SELECT IdStatus FROM Inventory.TransferenciasTit WHERE IdTransferenciaTit = @i", ("@i", vieja)));
            // Assert.NotNull on a scalar only proves the row exists, since a NULL column comes
            // back as DBNull.Value, not null.
            Assert.NotNull(Sql("SELECT Fecha FROM Inventory.TransferenciasRecibidasAutomaticamente WHERE IdTransferenciaTit = @i", ("@i", vieja)));
            // The transfer sent today must still have no reception date.
            Assert.Equal(DBNull.Value, Sql("SELECT FechaRecepcion FROM Inventory.TransferenciasTit WHERE IdTransferenciaTit = @i", ("@i", nueva)));
        }

        /// <summary>
        /// Con el cuadro base del día que entrega ADAM, cada ruta de preventa de la sucursal de distribución queda con su
        /// tripulación base: los puestos de la plantilla ocupados por los empleados del cuadro.
        /// </summary>
        [Fact]
        public void TripulacionADAM_ArmaLaTripulacionBaseDeLaRuta()
        {
            string codigo = Codigo("S"), ruta = Codigo("R");
            // The branch is inserted into both the kernel and the distribution branch tables, and
            // the route belongs to it.
            int idSucursal = Convert.ToInt32(Sql("INSERT INTO dbo.Sucursales (Codigo, IdEmpresa, Nombre) VALUES (@c, 1, @c) RETURNING IdSucursal", ("@c", codigo)));
            Sql("INSERT INTO Distribution.Sucursales (IdSucursal, Codigo, IdEmpresa) VALUES (@s, @c, 1)", ("@s", idSucursal), ("@c", codigo));
            int idRuta = Convert.ToInt32(Sql("INSERT INTO Distribution.RutasPreventa (Codigo, IdEmpresa, IdSucursal, Nombre) VALUES (@c, 1, @s, @c) RETURNING IdRutaPreventa", ("@c", ruta), ("@s", idSucursal)));
            // Two crew types, '1VEN' and '2AYU', both with TipoTripulacion 'P', are the positions
            // the base crew is built from.
            Sql("INSERT INTO Distribution.TripulantesTipos (Codigo, IdEmpresa, IdSucursal, Nombre, TipoTripulacion) VALUES ('1VEN', 1, @s, 'Vendedor', 'P'), ('2AYU', 1, @s, 'Ayudante', 'P')", ("@s", idSucursal));
            // The day's base table assigns employees 101 and 102 to the route by its code, with
            // positions 'V' and 'A'.
            Sql("INSERT INTO Distribution.CuadroBaseADAM (Fecha, Dato, CodigoRuta, IdEmpleado, Puesto) VALUES (@f, 'PRE', @r, 101, 'V'), (@f, 'PRE', @r, 102, 'A')", ("@f", DateTime.Today), ("@r", ruta));

            Completo(Ejecutar(client, "DISTRIBUTION_TRIPULACION_ADAM", new JObject { ["Fecha"] = DateTime.Today, ["IdEmpresa"] = 1 }.ToString()));

            string tripulacion = (string)Sql("SELECT IdTripulacion FROM Distribution.Tripulaciones WHERE IdSucursal = @s AND IdRuta = @r AND TipoTripulacion = 'P'", ("@s", idSucursal), ("@r", idRuta));
            // Both employees must appear on the route's 'P' crew flagged as Base.
            Assert.Equal(2L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Distribution.TripulacionesDet WHERE IdTripulacion = @t AND Base = @b AND IdEmpleado IN (101, 102)", ("@t", tripulacion), ("@b", true))));
        }

        /// <summary>La factura recibida en Dorrivan toma el estatus de su comprobante en Onili; el cambio queda anotado.</summary>
        [Fact]
        public void ComprobantesComprasStatus_MarcaLasFacturasCanceladas()
        {
            string uuid = Guid.NewGuid().ToString().ToUpperInvariant();
            // A purchase invoice and a fiscal receipt share one random UUID, and the receipt is
            // flagged as cancelled.
            Sql("INSERT INTO Purchasing.Facturas (IdProveedor, Serie, Folio, UUID, FechaDocumento, FechaFactura, HoraFactura) VALUES (1, 'A', 7, @u, @d, @f, @h)",
                ("@u", uuid), ("@d", DateTime.Today), ("@f", DateTime.Today), ("@h", DateTime.Now));
            Sql("INSERT INTO Accounting.ComprobantesFiscales (UUID, FechaFactura, HoraFactura, RFCEmisor, RFCReceptor, Version, Comprobante, Cancelado) VALUES (@u, @f, @h, 'AAA010101AAA', 'EAG811205M74', 3.3, '', @c)",
                ("@u", uuid), ("@f", DateTime.Today), ("@h", DateTime.Now), ("@c", true));

            Completo(Ejecutar(client, "PURCHASING_COMPROBANTES_STATUS", ""));

            Assert.True((bool)Sql("SELECT Cancelada FROM Purchasing.Facturas WHERE UUID = @u", ("@u", uuid)));
            // Exactly one log row with Cancelada true must record the change for this UUID.
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM Purchasing.FacturasEstatusLog WHERE UUID = @u AND Cancelada = @c", ("@u", uuid), ("@c", true))));
        }

        /// <summary>Las firmas de pedidos que pasan de los días que se guardan se borran con su archivo; las recientes quedan.</summary>
        [Fact]
        public void EliminarFirmas_BorraLasVencidasConSuArchivo()
        {
            string vieja = Codigo("F"), nueva = Codigo("F");
            // The old signature points to a real temporary file, so the test can check that the
            // job deletes the file as well as the row.
            string archivo = Path.Combine(Path.GetTempPath(), vieja + ".png");
            File.WriteAllText(archivo, "firma");
            // One signature is 200 days old and the other is from today; the recent one has an
            // empty file path.
            Sql("INSERT INTO Distribution.FirmasPedidos (IdPedidoTit, FechaPedido, Firma) VALUES (@p, @f, @a)", ("@p", vieja), ("@f", DateTime.Today.AddDays(-200)), ("@a", archivo));
            Sql("INSERT INTO Distribution.FirmasPedidos (IdPedidoTit, FechaPedido, Firma) VALUES (@p, @f, '')", ("@p", nueva), ("@f", DateTime.Today));

            Completo(Ejecutar(client, "CUSTOM_ELIMINA_FIRMAS", ""));

            Assert.False(File.Exists(archivo));
            // ExecuteScalar returns null only when no row matches, so Assert.Null means the old
            // signature row itself was deleted.
            Assert.Null(Sql("SELECT Firma FROM Distribution.FirmasPedidos WHERE IdPedidoTit = @p", ("@p", vieja)));
            Assert.NotNull(Sql("SELECT Firma FROM Distribution.FirmasPedidos WHERE IdPedidoTit = @p", ("@p", nueva)));
        }

        /// <summary>El ticket facturado en el kiosko se liga con la cuenta por cobrar de su pedido en cuanto el pedido la tiene.</summary>
        [Fact]
        public void FacturasKiosko_LigaElTicketConLaCuentaPorCobrar()
        {
            string conCuenta = Codigo("K"), sinCuenta = Codigo("K"), cuenta = Codigo("X");
            // Only the first order has a receivable; the second has no order row at all.
            Sql("INSERT INTO Sales.PedidosDorrivan (IdPedidoTit, FechaPedido, Origen, IdCuentaPorCobrar, FechaCuentaPorCobrar) VALUES (@p, @f, 'DorrivanZalteza', @c, @f)",
                ("@p", conCuenta), ("@f", DateTime.Today), ("@c", cuenta));
            foreach (string pedido in new[] { conCuenta, sinCuenta })
                Sql("INSERT INTO Credit.TicketsKiosko (IdPedidoTit, FechaPedido, Origen, RFC) VALUES (@p, @f, 'DorrivanZalteza', 'XAXX010101000')", ("@p", pedido), ("@f", DateTime.Today));

            Completo(Ejecutar(client, "FACTURAS_KIOSKO", ""));

            Assert.Equal(cuenta, Sql("SELECT IdCuentaPorCobrar FROM Credit.TicketsKiosko WHERE IdPedidoTit = @p", ("@p", conCuenta)));
            // The ticket without a receivable must hold the empty string, not NULL, after the job.
            Assert.Equal("", Sql("SELECT IdCuentaPorCobrar FROM Credit.TicketsKiosko WHERE IdPedidoTit = @p", ("@p", sinCuenta)));
        }

        /// <summary>
        /// Dos contribuyentes con el mismo RFC en la empresa se listan como repetidos; al unificarlos el deudor del repetido
        /// pasa al que se conserva y el repetido desaparece. Unificar un contribuyente que no existe da su error.
        /// </summary>
        [Fact]
        public void Contribuyentes_RepetidosSeListanYSeUnifican()
        {
            // A random RFC keeps the pair of duplicate taxpayers apart from those of earlier runs.
            string rfc = "XEX" + new Random().Next(100000, 999999) + "AB1";
            // Two taxpayers with the same RFC are created through the API; ids[0] is the one to
            // keep and ids[1] the duplicate.
            int[] ids = Enumerable.Range(0, 2).Select(i => (int)Enviar(client, "api/contabilidad/contribuyentes/update", new JObject
            {
                ["code"] = Codigo("R"), ["rfc"] = rfc, ["razonSocial"] = "Abarrotes " + i, ["idCompany"] = 1, ["idBranch"] = 1
            })["identity"]).ToArray();
            // The debtor is tied to the duplicate, so unification has to move it to the kept
            // taxpayer.
            int deudor = Convert.ToInt32(Sql("INSERT INTO Credit.Deudores (Codigo, IdEmpresa, IdSucursal, Nombre, IdContribuyente) VALUES (@c, 1, 1, 'Deudor', @i) RETURNING IdDeudor",
                ("@c", Codigo("D")), ("@i", ids[1])));
            const string Ruta = "api/custom/zalteza/credito/mantenimientoCredito/";

            // The listing must show this RFC with 2 duplicates.
            Assert.Equal(2, (int)((JArray)Leer(client, Ruta + "contribuyentes-repetidos-listar?idEmpresa=1")).Single(r => (string)r["rfc"] == rfc)["cantidadRepetidos"]);
            JArray detalle = (JArray)Leer(client, Ruta + "contribuyente-repetido?rfc=" + rfc + "&idEmpresa=1");
            Assert.Equal(deudor, (int)detalle.Single(r => (int)r["idContribuyente"] == ids[1])["idDeudor"]);

            Enviar(client, Ruta + "unificar-contribuyentes?idContribuyente=" + ids[0] + "&idEmpresa=1", null);
            Assert.Equal(ids[0], (int)Sql("SELECT IdContribuyente FROM Credit.Deudores WHERE IdDeudor = @d", ("@d", deudor)));
            // After unification only the kept taxpayer is listed for the RFC.
            Assert.Single((JArray)Leer(client, Ruta + "contribuyente-repetido?rfc=" + rfc + "&idEmpresa=1"));

            // The raw PostAsync is used because Enviar would assert success, and this call must
            // fail: the taxpayer was removed by the unification.
            HttpResponseMessage r = client.PostAsync(Ruta + "unificar-contribuyentes?idContribuyente=" + ids[1] + "&idEmpresa=1", null).Result;
            Assert.False(r.IsSuccessStatusCode);
            Assert.Contains("Error al unificar contribuyentes", r.Content.ReadAsStringAsync().Result);
        }

        /// <summary>
        /// El envío de un comprobante queda como tarea del servicio cliente; el primer dispositivo que pide sus tareas la
        /// toma, y al guardarla completada ya no se la vuelven a dar.
        /// </summary>
        [Fact]
        public void ServicioCliente_ElDispositivoTomaYTerminaSusTareas()
        {
            const string Ruta = "api/custom/zalteza/client-service/";
            string dispositivo = Codigo("PC");
            string correo = Codigo("c").ToLowerInvariant() + "@example.com";
            // Enqueues the sending of receipt A-15 to a random mailbox; the route must answer
            // true.
            Assert.True((bool)Leer(client, Ruta + "enqueue-comprobante?serie=A&folio=15&idServidorSmpt=1&correo=" + correo));

            // The device asks for its tasks and picks the one whose serialized parameters contain
            // the mailbox, since other runs may have left tasks too.
            JObject tarea = (JObject)((JArray)Leer(client, Ruta + "load-tareas?deviceName=" + dispositivo + "&ipAddress=127.0.0.1"))
                .Single(t => ((string)t["parameters"]).Contains(correo));
            Assert.Equal(dispositivo, (string)tarea["deviceName"]);
            Assert.Equal("FensaLin.Custom.Contabilidad.IntermediarioService", (string)tarea["className"]);
            // The parameters field is a JSON string, so it is parsed before its Folio is read.
            Assert.Equal(15, (int)JObject.Parse((string)tarea["parameters"])["Folio"]);

            // The task is marked completed with start and end times and saved back. The next load
            // for the same device must not include its ID.
            tarea["completed"] = true;
            tarea["timeStart"] = DateTimeOffset.Now;
            tarea["timeEnd"] = DateTimeOffset.Now;
            Assert.True((bool)Enviar(client, Ruta + "update-job", tarea));
            Assert.DoesNotContain((JArray)Leer(client, Ruta + "load-tareas?deviceName=" + dispositivo + "&ipAddress=127.0.0.1"), t => (int)t["idJobClientService"] == (int)tarea["idJobClientService"]);
        }

        /// <summary>
        /// La encuesta de la aplicación se guarda como instancia de su documento BPM y vuelve guardada, con el folio que
        /// queda anotado en bpm.AlmacenAppEncuesta.
        /// </summary>
        [Fact]
        public void Encuesta_SeGuardaYVuelveConSuFolio()
        {
            const string Bpm = "api/kernel/bpm/";
            string codigo = Codigo("ENC");
            // Local helper: takes the BPM catalog's create template, merges the data, forces
            // company and branch 1, and saves through update.
            Func<string, JObject, JToken> guardar = (catalogo, datos) =>
            {
                var info = (JObject)Leer(client, Bpm + catalogo + "/create");
                info.Merge(datos);
                info["idCompany"] = 1;
                info["idBranch"] = 1;
                return Enviar(client, Bpm + catalogo + "/update", info);
            };
            // Returns a new minimal shape object on each call, so the version and the workflow
            // step do not share one JObject.
            Func<JToken> forma = () => new JObject { ["id"] = 0, ["state"] = "ADDED", ["type"] = "basic.Rect", ["position"] = new JObject { ["x"] = 0, ["y"] = 0 },
                ["size"] = new JObject { ["width"] = 80, ["height"] = 40 } };
            // The random document code also prefixes the instance folio checked at the end.
            int doc = (int)guardar("documentos", new JObject { ["code"] = codigo, ["nombre"] = "Encuesta" })["identity"];
            // Version 0 is saved with an empty business class, a start shape and no columns.
            Enviar(client, Bpm + "documentos/save-version?idDocumento=" + doc, new JObject
                { ["version"] = 0, ["fecha"] = "2020-01-01T00:00:00", ["claseBusiness"] = "", ["startShape"] = forma(), ["columns"] = new JArray() });
            int texto = (int)guardar("tiposdato", new JObject { ["code"] = Codigo("TD"), ["nombre"] = "STRING", ["tag"] = "STRING" })["identity"];
            // A complex root field "Encuesta" and its string child "Nombre" define the document's
            // content shape for version 1.
            int raiz = (int)guardar("campos", new JObject { ["code"] = "", ["nombre"] = "Encuesta", ["xmlTag"] = "Encuesta", ["idPadre"] = 0, ["idDocumento"] = doc,
                ["version"] = 1, ["complexType"] = true, ["orden"] = 1 })["identity"];
            guardar("campos", new JObject { ["code"] = "", ["nombre"] = "Nombre", ["xmlTag"] = "Nombre", ["idPadre"] = raiz, ["idDocumento"] = doc, ["version"] = 1,
                ["idTipoDato"] = texto, ["orden"] = 1 });
            // Version 1 gets a one-step workflow, CAPTURA, that is both the start and the end.
            Enviar(client, Bpm + "workflow/save-workflow?idDocumento=" + doc + "&version=1", new JArray(new JObject
            {
                ["state"] = "ADDED", ["idWorkflowStep"] = 1, ["tag"] = "CAPTURA", ["statusText"] = "CAPTURA", ["order"] = 1, ["isStart"] = true, ["isEnd"] = true,
                ["options"] = new JArray(), ["stepShape"] = forma()
            }));

            // An empty instance of version 1 is created and its JSON content set to the same shape
            // as the fields defined above.
            var encuesta = (JObject)Leer(client, Bpm + "documentos/create-instance-json?idDocumento=" + doc + "&version=1");
            encuesta["contenidoJson"] = new JObject { ["Encuesta"] = new JObject { ["Nombre"] = "Tienda" } };
            JToken guardada = Enviar(client, "api/custom/zalteza/geomarketing/encuesta/save-instance-json-encuesta", encuesta);
            Assert.NotNull(guardada);
            // The first saved instance of a new document code gets the folio of the code followed
            // by -000001, and that folio is also written to bpm.AlmacenAppEncuesta.
            Assert.Equal(codigo + "-000001", (string)guardada["folio"]);
            Assert.Equal("Tienda", (string)guardada["contenidoJson"]["Encuesta"]["Nombre"]);
            Assert.Equal(1L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM bpm.AlmacenAppEncuesta WHERE Folio = @f", ("@f", codigo + "-000001"))));
        }
    }
}

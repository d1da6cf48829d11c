/*
 * Calls one controller from each custom part over HTTP with the logged-in client, and drives some
 * business classes directly with the session id read from that client's headers. The Analytic test
 * chains a datasource type, a datasource, a query and a report, loads the report table, then runs
 * the same query as a kernel async task and polls its status. The Translator test registers
 * drivers by assembly and class name and runs a transpiler from a delimited file into a SQL table.
 * It then reads back the written rows and the history entry. The remaining tests save and read a
 * locker, store poliza associations as JSON, and load custom classes by assembly name.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Text;
using Miratix.Business.Translator;
using Miratix.Data;
using Miratix.Kernel.Custom;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Custom.Tests
{
    /// <summary>
    /// Un controlador de cada parte (Analytic, Translator, FensaLin, Lorlerel) respondiendo desde Miratix.Web con la
    /// sesión del usuario semilla "admin", y los trabajos que los usan.
    /// </summary>
    [Collection("Host")]
    public class ControladoresTests : IDisposable
    {
        private readonly HttpClient client;
        private readonly Guid sessionID;

        public ControladoresTests(MiratixHost host)
        {
            client = host.Entrar();
            // The client from Entrar carries the Miratix-sessionID header, and the facades and
            // services called directly take that id.
            sessionID = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
        }

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Unlike CustomEntorno.Codigo, this version leaves the 8 hex characters in lower case.
        /// </summary>
        private static string Codigo(string prefijo)
        {
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Each catalog saves by posting to its route plus "update". The response body is used as
        /// the assertion message, so a failed save shows the server's error.
        /// </summary>
        private JObject Guardar(string ruta, JObject info)
        {
            HttpResponseMessage r = client.PostAsync(ruta + "update", new StringContent(info.ToString(), Encoding.UTF8, "application/json")).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, cuerpo);
            return JObject.Parse(cuerpo);
        }

        /// <summary>
        /// The connection is closed in finally, even when the sentence throws.
        /// </summary>
        private static void Ejecutar(string sentencia)
        {
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                new SentenceSQL(sentencia, conexion).Execute();
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
        }

        [Fact]
        public void Analytic_ReporteCargaSuTablaDesdeLaConsultaDeSuOrigen()
        {
            // Origen de datos: la misma base del servidor, registrada con su cadena de conexión y tipo "Sql".
            int sucursal = new Random().Next(1000, 1000000);
            // The type code is fixed at "Sql", so only the random branch varies between runs.
            int idTipo = (int)Guardar("api/analytic/datasourcestype/", new JObject { ["code"] = "Sql", ["nombre"] = "SQL Server", ["idCompany"] = 1, ["idBranch"] = sucursal })["identity"];
            string codigoOrigen = Codigo("DS");
            int idOrigen = (int)Guardar("api/analytic/datasources/", new JObject
            {
                ["code"] = codigoOrigen, ["nombre"] = "Origen " + codigoOrigen, ["idCompany"] = 1, ["idBranch"] = 1,
                ["cadenaConexion"] = DataServices.ConnectionString(), ["idDatasourceType"] = idTipo
            })["identity"];
            // @Codigo in the sentence is bound from the values sent when the table is loaded.
            int idConsulta = (int)Guardar("api/analytic/queries/", new JObject
            {
                ["code"] = Codigo("Q"), ["nombre"] = "Orígenes", ["idCompany"] = 1, ["idBranch"] = 1, ["timeWait"] = 30, ["idDataSource"] = idOrigen,
                ["sentence"] = "SELECT Codigo, Nombre FROM Analytic.Datasources WHERE Codigo = @Codigo"
            })["identity"];
            // The report is saved with one table in state ADDED. Its definition keeps only the
            // Nombre column.
            JObject reporte = Guardar("api/analytic/reports/", new JObject
            {
                ["code"] = Codigo("R"), ["nombre"] = "Reporte", ["descripcion"] = "", ["idCompany"] = 1, ["idBranch"] = 1,
                ["tables"] = new JArray(new JObject
                {
                    ["state"] = "ADDED", ["idDatasource"] = idOrigen, ["idQuery"] = idConsulta,
                    ["definicion"] = "[{\"Name\":\"Nombre\",\"Text\":\"Nombre\",\"Index\":0,\"Visible\":true}]"
                })
            });
            // The saved report comes back with its tables, each with its new id, which
            // load-report-table takes as idReporTable.
            int idTabla = (int)reporte["tables"][0]["id"];

            // values is a JSON object that names the @Codigo parameter, URL-escaped for the query
            // string.
            string valores = Uri.EscapeDataString("{\"Codigo\":\"" + codigoOrigen + "\"}");
            HttpResponseMessage r = client.GetAsync("api/analytic/reports/load-report-table?idReporTable=" + idTabla + "&values=" + valores).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, cuerpo);

            JObject tabla = JObject.Parse(cuerpo);
            // Only the defined column is returned, and filtering on the new code leaves a single
            // row.
            Assert.Single(tabla["columns"]);
            Assert.Single(tabla["rows"]);
            Assert.Equal("Origen " + codigoOrigen, (string)tabla["rows"][0]["cells"][0]["text"]);

            // La misma consulta como tarea asíncrona del kernel: corre en segundo plano y su estado se lee por la API de la cola.
            string arreglo = Uri.EscapeDataString("[{\"Codigo\":\"" + codigoOrigen + "\"}]");
            // This route takes the values as a JSON array of objects rather than a single object,
            // and answers with the id of the queued task.
            r = client.GetAsync("api/analytic/queries/get-async-datasource-api?idQuery=" + idConsulta + "&idDatasource=" + idOrigen + "&values=" + arreglo).Result;
            cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, cuerpo);
            int idTarea = (int)JObject.Parse(cuerpo)["idAsyncTask"];
            JObject detalle = null;
            // Polls up to 100 times at 100 ms and stops once the task is complete or flagged as an
            // error. errorEjecucion then serves as the failure message.
            for (int i = 0; i < 100; i++)
            {
                detalle = JObject.Parse(client.GetStringAsync("api/kernel/queue/async/get-detail?idAsyncTask=" + idTarea).Result);
                if ((bool)detalle["completo"] || (bool)detalle["error"])
                    break;
                System.Threading.Thread.Sleep(100);
            }
            Assert.True((bool)detalle["completo"], (string)detalle["errorEjecucion"]);
            Assert.Contains("Origen " + codigoOrigen, (string)detalle["result"]);
        }

        [Fact]
        public void Translator_TranspiladorImportaUnArchivoDelimitadoAUnaTablaSqlYGuardaSuHistorico()
        {
            // Drivers registrados como los encuentra DatasetService: ensamblado por nombre y clase.
            EnsambladoInfo ensamblado = new EnsambladoFacade().Update(sessionID, new EnsambladoInfo
            {
                Code = Codigo("E"), Nombre = "Translator", AssemblyName = "Miratix.Business.Translator", IdCompany = 1, IdBranch = 1
            });
            var drivers = new DriverFacade();
            // Each driver names a class inside the assembly registered above. FileSystemDriver is
            // used for the delimited input and SqlDriver for the table output.
            int idArchivo = drivers.Update(sessionID, new DriverInfo { Code = Codigo("D"), Nombre = "Delimitado", IdEnsamblado = ensamblado.Identity, Clase = "Miratix.Business.Translator.FileSystemDriver", IdCompany = 1, IdBranch = 1 }).Identity;
            int idSql = drivers.Update(sessionID, new DriverInfo { Code = Codigo("D"), Nombre = "SQL", IdEnsamblado = ensamblado.Identity, Clase = "Miratix.Business.Translator.SqlDriver", IdCompany = 1, IdBranch = 1 }).Identity;
            int idTranspilador = (int)Guardar("api/translator/transpilers/", new JObject { ["code"] = Codigo("T"), ["nombre"] = "Cobros", ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];

            // All three target columns are varchar, so Importe is stored as the text that appears
            // in the file.
            Ejecutar("create table if not exists dbo.TranslatorPruebas (\"Folio\" varchar(20), \"Cliente\" varchar(100), \"Importe\" varchar(20))");
            string lote = Codigo("L");
            // A header row plus two data rows whose Folio starts with the batch code. The second
            // Cliente is quoted and contains the delimiter.
            string archivo = "Folio,Cliente,Importe\n" + lote + "-1,Ana,100.50\n" + lote + "-2,\"Pérez, Juan\",20\n";
            // The SqlDriver's server, database and credentials are taken from the application's
            // own connection string.
            var conexion = new System.Data.SqlClient.SqlConnectionStringBuilder(DataServices.ConnectionString());
            var destino = new System.Collections.Generic.List<ParameterInfo>
            {
                new ParameterInfo { Field = "Server", Value = conexion.DataSource },
                new ParameterInfo { Field = "Database", Value = conexion.InitialCatalog },
                new ParameterInfo { Field = "UserName", Value = conexion.UserID },
                new ParameterInfo { Field = "Passwd", Value = conexion.Password },
                new ParameterInfo { Field = "Schema", Value = "dbo" },
                new ParameterInfo { Field = "Table", Value = "TranslatorPruebas" },
            };
            // OrderColumn is the 1-based position in the file, and StartRow 2 skips the header.
            // The same fields are used both to write and to read back.
            var campos = new System.Collections.Generic.List<FieldInfo>
            {
                new FieldInfo { Name = "Folio", Field = "Folio", OrderColumn = 1, StartRow = 2 },
                new FieldInfo { Name = "Cliente", Field = "Cliente", OrderColumn = 2, StartRow = 2 },
                new FieldInfo { Name = "Importe", Field = "Importe", OrderColumn = 3, StartRow = 2 },
            };

            // Como CobranzaService encola el trabajo: el transpilador con sus datasets y el archivo en FileContent,
            // serializado; y como JobTranspiler lo ejecuta: Create(parámetros), referencia y TranspilerFacade.
            TranspilerInfo transpilador = new TranspilerFacade().GetDetail(sessionID, idTranspilador, false);
            // The file is passed base64-encoded in FileContent, with a comma as the delimiter.
            transpilador.DatasetInput = new DatasetInfo
            {
                IdDriver = idArchivo, Fields = campos,
                Parameters = new System.Collections.Generic.List<ParameterInfo>
                {
                    new ParameterInfo { Field = "FileContent", Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(archivo)) },
                    new ParameterInfo { Field = "Delimiter", Value = "," },
                }
            };
            transpilador.DatasetOutput = new DatasetInfo { IdDriver = idSql, Fields = campos, Parameters = destino };
            // Serializing the transpiler and passing it through TranspilerService.Create rebuilds
            // the info from JSON before it runs.
            string parametros = Newtonsoft.Json.JsonConvert.SerializeObject(transpilador);

            TranspilerInfo info = new TranspilerService(sessionID).Create(parametros);
            // Referencia tags the history entry and is the key that get-last-hist searches by.
            info.Referencia = lote;
            new TranspilerFacade().Transpiler(sessionID, info);

            // Lo escrito se lee con el mismo driver SQL.
            ParameterInfo[] lectura = destino.Concat(new[] { new ParameterInfo { Field = "Conditions", Value = "Folio LIKE '" + lote + "%' ORDER BY Folio" } }).ToArray();
            // Conditions is added to the read parameters. Ordering by Folio puts the "-1" row
            // before the "-2" row.
            DataTable escrito = new SqlDriver().Read(lectura, campos.ToArray());
            Assert.Equal(2, escrito.Rows.Count);
            Assert.Equal("Ana", escrito.Rows[0]["Cliente"]);
            // 100.50 stays exactly as written, because the column is text.
            Assert.Equal("100.50", escrito.Rows[0]["Importe"]);
            // The quoted field arrives as one value with the comma included and its quotes kept.
            Assert.Equal("\"Pérez, Juan\"", escrito.Rows[1]["Cliente"]);

            JObject historico = JObject.Parse(client.GetStringAsync("api/translator/transpilers/get-last-hist?referencia=" + lote).Result);
            Assert.Equal(idTranspilador, (int)historico["idTranspiler"]);
            Assert.Equal(lote, (string)historico["referencia"]);
        }

        [Fact]
        public void FensaLin_LockerSeGuardaYSeLee()
        {
            const string Lockers = "api/ixbeto.custom/lockers/";
            string codigo = Codigo("L");
            // The locker is saved with two keys and a pending key debt, and then read back by id.
            int id = (int)Guardar(Lockers, new JObject { ["code"] = codigo, ["estatus"] = true, ["cantLlaves"] = 2, ["adeudoLlaves"] = true, ["idCompany"] = 1, ["idBranch"] = 1 })["identity"];

            JObject locker = JObject.Parse(client.GetStringAsync(Lockers + "get-detail-id?itemID=" + id).Result);
            Assert.Equal(codigo, (string)locker["code"]);
            Assert.Equal(2, (int)locker["cantLlaves"]);
            Assert.True((bool)locker["adeudoLlaves"]);
        }

        [Fact]
        public void Lorlerel_AsociacionesDePolizasSeGuardanComoJson()
        {
            // A new Guid as the company key keeps this run's row apart from rows left by other
            // runs.
            string empresa = Guid.NewGuid().ToString();
            string asociaciones = "[{\"Fecha\":\"2024-01-02\",\"TipoPol\":1,\"Folio\":\"7\",\"Movimientos\":[{\"Cuenta\":\"101\",\"UUID\":\"U-1\",\"Importe\":10.5}]}]";
            HttpResponseMessage r = client.PostAsync("api/custom/lorlerel/poliza-comprobante/update-asociacion?guidEmpresa=" + empresa,
                new StringContent(asociaciones, Encoding.UTF8, "application/json")).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, cuerpo);
            // The controller answers with the bare JSON value true.
            Assert.Equal("true", cuerpo);

            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                var consulta = new SentenceSQL("SELECT Referencia FROM Lorlerel.PolizasAsociaciones WHERE GuidEmpresa = @GuidEmpresa", conexion);
                consulta.Parameters.Add("@GuidEmpresa", DbType.String).Value = empresa;
                // The Referencia column holds the posted JSON array, so it parses back and the
                // nested UUID can be checked.
                JArray guardadas = JArray.Parse((string)consulta.GetScalar());
                Assert.Equal("U-1", (string)guardadas[0]["Movimientos"][0]["UUID"]);
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
        }

        [Fact]
        public void Lorlerel_AlmacenDigitalSeCargaPorElNombreDelEnsamblado()
        {
            // The second constructor argument is null, and only GetAlmacen is used.
            var servicio = new Lorlerel.Custom.PolizaComprobanteService(sessionID, null);

            // The store is resolved from an assembly name and a class name.
            Lorlerel.Custom.IAlmacen almacen = servicio.GetAlmacen("Lorlerel.Custom", "Lorlerel.Custom.AlmacenDigital");

            Assert.IsType<Lorlerel.Custom.AlmacenDigital>(almacen);
        }

        [Fact]
        public void FensaLin_FormatoCargadoPorNombreRechazaAbonosNegativosQueSuperanLosPositivos()
        {
            // Los formatos de cobranza son clases custom de transpiladores: se crean por ensamblado y clase.
            var formato = (FensaLin.Custom.Credito.Formato)System.Reflection.Assembly.Load("FensaLin.Custom").CreateInstance("FensaLin.Custom.Credito.CobranzaSAP", true);
            Assert.IsAssignableFrom<ITranspilator>(formato);

            DataTable importes = new DataTable();
            importes.Columns.Add("IMPORTE NETO", typeof(string));
            importes.Rows.Add("1000");
            importes.Rows.Add("-200");
            // A positive 1000 against a negative -200 passes the check.
            Assert.True(formato.ValidarSumaCantidadesNegativas(importes, "SAP"));

            importes.Rows.Add("-800");
            // After adding -800, the negatives total -1000, which matches the positive 1000, and
            // the check returns false.
            Assert.False(formato.ValidarSumaCantidadesNegativas(importes, "SAP"));
        }
    }
}

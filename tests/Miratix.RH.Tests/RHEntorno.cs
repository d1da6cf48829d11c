using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Un periodo de RH dado de alta una vez por corrida, por la API como lo haría un usuario y con códigos propios:
    /// una compañía en la base de ADAM (el sustituto stubs/Adam: compañía, clase, tipo, periodo 10 de 2024 del 4 al 10
    /// de marzo, dos trabajadores y sus movimientos), su empresa ADAM, compañía y clase en RH, los trabajadores importados
    /// de ADAM (con plaza y tipo de régimen), un reloj en el sustituto stubs/Checador (puerto MIRATIX_CHECADOR_PORT o 8733)
    /// con los dos como usuarios y sus checadas del 4 y 5 de marzo ya descargadas, y un turno de lunes a viernes de 09:00
    /// a 18:00 (retardo a los 10 minutos, falta a los 30).
    /// </summary>
    internal sealed class RHEntorno
    {
        /// <summary>
        /// Guards both the single shared instance and the one-time Timbrado setup, so parallel
        /// tests cannot build either twice.
        /// </summary>
        private static readonly object Candado = new object();
        private static RHEntorno actual;

        public readonly HttpClient C;
        /// <summary>
        /// Six uppercase hex characters, shared by every code this run creates. For example,
        /// Compania becomes "C" plus S, seven characters, so parallel runs on the same databases
        /// are unlikely to collide.
        /// </summary>
        public readonly string S = Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
        public readonly string Compania, Clase, TipoNomina, Ip, Ana, Luis;
        public readonly int IdEmpresaAdam, IdCompania, IdClase, IdChecador, IdTurno, IdAna, IdLuis, IdTareaImportacion;
        private int conceptoFicha;
        private bool timbra;

        /// <summary>La cola se revisa cada 2 s en las pruebas (Program.cs lo lee antes de construir el host).</summary>
        [ModuleInitializer]
        internal static void IntervaloDeLaCola()
        {
            // Runs before any test in the assembly. An existing value is left alone, so a value
            // set outside the tests wins. The double underscore is how .NET configuration reads
            // "Cola:IntervaloSegundos" from the environment.
            if (Environment.GetEnvironmentVariable("Cola__IntervaloSegundos") == null)
                Environment.SetEnvironmentVariable("Cola__IntervaloSegundos", "2");
        }

        public static RHEntorno De(MiratixHost host)
        {
            // One environment per run, shared by all tests. The host passed on later calls is
            // ignored.
            lock (Candado)
                return actual ?? (actual = new RHEntorno(host));
        }

        private RHEntorno(MiratixHost host)
        {
            // Every API call below goes through C, so it is assigned first.
            C = host.Entrar();
            Compania = "C" + S; Clase = "K" + S; TipoNomina = "T" + S;
            var azar = new Random();
            // Each octet is 0 to 255. Checar sends this same IP, so the stub can match checadas to
            // this reloj.
            Ip = "10.8." + azar.Next(256) + "." + azar.Next(256);
            // n is 10000 to 99998. For n = 12345, Ana is "123451" and Luis is "123452": six
            // digits, differing only in the last one.
            int n = azar.Next(10000, 99999);
            Ana = n + "1"; Luis = n + "2";
            // Replace leaves the string unchanged if it lacks exactly "Initial Catalog=miratix".
            // In that case the ADAM empresa would point at the main database.
            string cadena = MiratixHost.ConnectionString().Replace("Initial Catalog=miratix", "Initial Catalog=adam");
            IdEmpresaAdam = Id(Guardar("api/rh/empresas-adam/", new JObject { ["nombre"] = "ADAM " + S, ["cadenaConexion"] = cadena, ["banco"] = 0 }));
            // Must follow the creation of IdEmpresaAdam, because Adam() reaches that database
            // through it. Conceptos 1 and 101 are shared by every run, hence "on conflict do
            // nothing".
            Adam(@"insert into dbo.companias values (@c, 'Comercial Prueba SA de CV', 'CPR010101AB1', 'Y1234567890', 'JAL');
                insert into dbo.clases_nomina values (@k, 'Clase semanal');
                insert into dbo.tipos_nomina values (@t, @k, 'Semanal', 'Semanal');
                insert into dbo.periodos values (@c, @t, 2024, 10, '2024-03-04', '2024-03-10', '2024-03-08');
                insert into dbo.trabajadores_grales (compania, trabajador, nombre, apellido_paterno, apellido_materno, rfc, curp, imss, clase_nomina,
                    tipo_nomina, fecha_ingreso, fecha_antiguedad, sueldo_diario, salario_integrado)
                values (@c, @a, 'Ana', 'Ruiz', 'Mora', 'RUMA900101AB1', 'RUMA900101MJCZRN01', '12345678901', @k, @t, '2020-01-06', '2020-01-06', 300, 315.5),
                    (@c, @l, 'Luis', 'Gómez', 'Paz', 'GOPL910202AB2', 'GOPL910202HJCMZS02', '12345678902', @k, @t, '2021-06-01', '2021-06-01', 280, 290);
                insert into dbo.conceptos values (1, 'Sueldo', 'P', '001'), (101, 'ISR', 'D', '002') on conflict do nothing;
                insert into dbo.movimientos (compania, tipo_nomina, anio, periodo, fecha, trabajador, concepto, importe, gravado, exento)
                values (@c, @t, 2024, 10, '2024-03-08', @a, 1, 2100, 2100, 0), (@c, @t, 2024, 10, '2024-03-08', @a, 101, 180, 0, 0),
                    (@c, @t, 2024, 10, '2024-03-08', @l, 1, 1960, 1960, 0), (@c, @t, 2024, 10, '2024-03-08', @l, 101, 150, 0, 0)");
            // Same code as the ADAM compania and the same registro patronal inserted above.
            IdCompania = Id(Guardar("api/rh/companias/", new JObject { ["code"] = Compania, ["nombre"] = "Comercial", ["idEmpresaAdam"] = IdEmpresaAdam, ["registroPatronal"] = "Y1234567890" }));
            IdClase = Id(Guardar("api/rh/clases-nominas/", new JObject { ["code"] = Clase, ["nombre"] = "Semanal", ["descripcion"] = "Semanal", ["idCompania"] = IdCompania, ["idStatus"] = 1 }));

            // One range per year 1 to 6, with 10 + 2 × years days: 12, 14, … 22.
            Enviar(HttpMethod.Post, "api/rh/clases-nominas/save-rangos-vacacionales", new JArray(Enumerable.Range(1, 6).Select(a => new JObject
            {
                ["idClaseNomina"] = IdClase, ["anios"] = a, ["dias"] = 10 + 2 * a, ["diasVacaciones"] = 10 + 2 * a, ["diasDisfrute"] = 10 + 2 * a, ["state"] = "ADDED"
            })));
            // Sucursal contable de la 1: la nómina toma de ella la serie y la empresa emisora de los recibos.
            var sucursal = (JObject)Enviar(HttpMethod.Get, "api/contabilidad/sucursales/get-detail-id?itemID=1", null);
            // Company and branch are forced to 1 before saving the sucursal back.
            sucursal["idCompany"] = 1; sucursal["idBranch"] = 1;
            Enviar(HttpMethod.Post, "api/contabilidad/sucursales/update", sucursal);
            // The import runs as a queued task. Only its id comes back, so the employees are
            // polled for below.
            IdTareaImportacion = (int)Enviar(HttpMethod.Get, "api/rh/empleados/importar-empleados-adam?idSucursal=1", null)["idAsyncTask"];
            // Escalar returns 0 until the row exists, and Esperar keeps retrying on 0 for up to 60
            // s.
            IdAna = Esperar(() => Escalar("SELECT IdEmpleado FROM RH.Empleados WHERE Codigo = @p0", Ana), "importar de ADAM a " + Ana);
            IdLuis = Esperar(() => Escalar("SELECT IdEmpleado FROM RH.Empleados WHERE Codigo = @p0", Luis), "importar de ADAM a " + Luis);
            // Needs IdAna and IdLuis, so it must run after the import has produced them.
            Plaza();

            // 0 if the assembly is not registered, which the firmware save then receives as is.
            int ensamblado = Escalar("SELECT IdEnsamblado FROM dbo.Ensamblados WHERE Ensamblado = @p0", "Miratix.RH");
            int firmware = Id(Guardar("api/rh/firmwares/", new JObject { ["nombre"] = "ZKTeco", ["clase"] = "Miratix.Business.RH.ZKDeviceClient", ["idEnsamblado"] = ensamblado }));
            IdChecador = Id(Guardar("api/rh/checadores/", new JObject
            {
                ["nombre"] = "Entrada", ["tipoConexion"] = "IP", ["direccionIp"] = Ip, ["puerto"] = 4370, ["ordenDescarga"] = 1, ["licencia"] = "SN-" + S,
                ["idFirmware"] = firmware, ["enlaceRemoto"] = true, ["direccionEnlace"] = "127.0.0.1", ["puertoEnlace"] = PuertoChecador, ["usuarios"] = new JArray()
            }));
            // Users are exported to the reloj before any checada is posted for them.
            Enviar(HttpMethod.Post, "api/rh/checadores/export-users?idChecador=" + IdChecador + "&sincronizarChecador=true", new JArray(
                new JObject { ["codigo"] = Ana, ["nombre"] = "Ana Ruiz", ["afectaIncidencia"] = true, ["idEmpleado"] = IdAna, ["activo"] = true },
                new JObject { ["codigo"] = Luis, ["nombre"] = "Luis Gomez", ["afectaIncidencia"] = true, ["idEmpleado"] = IdLuis, ["activo"] = true }));
            // Against the 09:00 entry: 09:05 is 5 min late, inside the 10-min retardo tolerance.
            // 09:20 is 20 min, between 10 and 30. Luis's 09:45 is 45 min, past the 30-min falta
            // tolerance.
            Checar(Ana, "2024-03-04T09:05:00"); Checar(Ana, "2024-03-04T18:02:00"); Checar(Ana, "2024-03-05T09:20:00"); Checar(Ana, "2024-03-05T18:00:00");
            Checar(Luis, "2024-03-04T09:45:00"); Checar(Luis, "2024-03-04T18:00:00");
            // Download comes after all checadas, because it takes whatever the stub holds at that
            // moment.
            Assert.True((bool)Enviar(HttpMethod.Post, "api/rh/checadores/download-transacciones?idChecador=" + IdChecador, null));

            // Times go as DateTime on this fixed date: entry 09:00, exit 18:00, comida 14:00.
            DateTime dia = new DateTime(1900, 1, 1);
            int horario = Id(Guardar("api/rh/horarios/", new JObject
            {
                ["nombre"] = "Oficina", ["tipoHorario"] = "F", ["jornada"] = 8, ["horaEntrada"] = dia.AddHours(9), ["horaSalida"] = dia.AddHours(18), ["diasHorario"] = 5,
                ["horaComida"] = dia.AddHours(14), ["toleranciaRetardo"] = 10, ["toleranciaFalta"] = 30, ["toleranciaAntesEntrada"] = 60, ["toleranciaDespuesSalida"] = 180,
                ["tipoEvaluacion"] = ""
            }));
            // Days 1 and 7 get idHorario 0. Days 2 to 6 get the horario, five days, matching
            // diasHorario = 5.
            IdTurno = Id(Guardar("api/rh/turno/", new JObject
            {
                ["nombre"] = "Lunes a viernes", ["tipo"] = "S", ["tipoPeriodo"] = "S", ["ciclo"] = 1, ["retardos"] = 2, ["periodoDias"] = 30, ["accion"] = "F",
                ["horarios"] = new JArray(Enumerable.Range(1, 7).Select(d => new JObject { ["dia"] = d, ["ciclo"] = 1, ["idHorario"] = d >= 2 && d <= 6 ? horario : 0, ["state"] = "ADDED" }))
            }));
            Enviar(HttpMethod.Post, "api/rh/turno/add-turno-empleados?idTurno=" + IdTurno, new JArray(new JObject { ["id"] = IdAna }, new JObject { ["id"] = IdLuis }));
        }

        /// <summary>Departamento, puesto (con su riesgo) y plaza, y el tipo de régimen que el recibo de nómina lee del empleado.</summary>
        private void Plaza()
        {
            // Régimen, riesgo, departamento, puesto and plaza are created in dependency order.
            // Each one needs the id of the one before it.
            int regimen = Id(Guardar("api/contabilidad/tipos-regimenes/", new JObject { ["nombre"] = "Sueldos", ["descripcion"] = "Sueldos", ["codigoFiscal"] = "02" }));
            int riesgo = Id(Guardar("api/contabilidad/riesgos-puestos/", new JObject { ["nombre"] = "Clase I", ["descripcion"] = "Clase I", ["codigoFiscal"] = "1" }));
            int departamento = Id(Guardar("api/rh/departamento/", new JObject { ["nombre"] = "Administración", ["idPadre"] = 0 }));
            int puesto = Id(Guardar("api/rh/puesto/", new JObject { ["nombre"] = "Auxiliar", ["idPadre"] = 0, ["idDepartamento"] = departamento, ["idRiesgoPuesto"] = riesgo }));
            int plaza = Id(Guardar("api/rh/plazas/", new JObject { ["nombre"] = "Auxiliar " + S, ["idPuesto"] = puesto }));
            // The plaza and régimen are written straight to the table for both imported employees
            // at once.
            Sql("UPDATE RH.Empleados SET IdPlaza = @p0, IdTipoRegimen = @p1 WHERE IdEmpleado IN (@p2, @p3)", plaza, regimen, IdAna, IdLuis);
        }

        /// <summary>
        /// Lo que el timbrado de los recibos pide, una vez por corrida: un CSD de prueba (RSA autofirmado, número de serie de 20
        /// dígitos en ASCII, llave PKCS#8 cifrada) y su serie como serie de nómina de la sucursal contable 1, el código postal de la
        /// sucursal 1 (lugar de expedición), la empresa 1 que emite en pesos con RFC y régimen de pruebas, timbra con el PAC DIGIBOX
        /// (el sustituto stubs/Timbrado) e imprime los recibos con un formato, y el banco de la empresa de ADAM.
        /// </summary>
        public void Timbrado()
        {
            // Same lock as De(), so concurrent tests wait for one setup.
            lock (Candado)
            {
                if (timbra)
                    return;
                // The certificate id outlives the key's using block; the key is disposed once both
                // files are exported.
                int certificado;
                using (RSA llave = RSA.Create(2048))
                {
                    var solicitud = new CertificateRequest("CN=EMPRESA DE PRUEBA EPR010101AB1", llave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    // Self-signed, valid from yesterday to two years ahead. The serial is 16 fixed
                    // digits plus a 4-digit random (1000–9998): 20 ASCII digits.
                    byte[] cer = solicitud.Create(solicitud.SubjectName, X509SignatureGenerator.CreateForRSA(llave, RSASignaturePadding.Pkcs1), DateTimeOffset.Now.AddDays(-1),
                        DateTimeOffset.Now.AddYears(2), Encoding.ASCII.GetBytes("3000100000040000" + RandomNumberGenerator.GetInt32(1000, 9999))).RawData;
                    // This password must equal passwordPK sent with the certificate below.
                    byte[] key = llave.ExportEncryptedPkcs8PrivateKey("12345678a", new PbeParameters(PbeEncryptionAlgorithm.Aes256Cbc, HashAlgorithmName.SHA256, 1000));
                    certificado = Id(Guardar("api/contabilidad/cfd-certificados/", new JObject
                    {
                        ["nombre"] = "CSD de prueba", ["passwordPK"] = "12345678a", ["certificado"] = Archivo(cer, "cer", "accounting-certificados"),
                        ["llavePrivada"] = Archivo(key, "key", "accounting-certificados")
                    }));
                }
                var sucursal = (JObject)Enviar(HttpMethod.Get, "api/contabilidad/sucursales/get-detail-id?itemID=1", null);
                // A new serie bound to the new certificate replaces the sucursal's serie de
                // nómina.
                sucursal["idSerieNomina"] = Id(Guardar("api/contabilidad/cfdseries/", new JObject { ["idCFDCertificado"] = certificado }));
                Enviar(HttpMethod.Post, "api/contabilidad/sucursales/update", sucursal);

                var domicilio = (JObject)Enviar(HttpMethod.Get, "api/kernel/security/sucursales/get-detail-id?itemID=1", null);
                domicilio["domicilio"]["codigoPostal"] = "06000";
                Enviar(HttpMethod.Post, "api/kernel/security/sucursales/update", domicilio);

                var empresa = (JObject)Enviar(HttpMethod.Get, "api/contabilidad/empresas/get-detail-id?itemID=1", null);
                empresa["idRegimenFiscal"] = 601;
                empresa["idDivisa"] = 100;
                // First throws if the keyword search returns no entry with codigo exactly
                // "DIGIBOX".
                empresa["idPac"] = Enviar(HttpMethod.Get, "api/contabilidad/pacs/search-keyword?idBranch=1&keyword=DIGIBOX", null).First(p => (string)p["codigo"] == "DIGIBOX")["id"];
                // An empty report definition, just enough to be stored as the recibo format.
                empresa["idFormatoReciboNomina"] = Id(Guardar("api/kernel/general/formatos/", new JObject
                {
                    ["nombre"] = "Recibo de nómina", ["archivo"] = Archivo(Encoding.UTF8.GetBytes("<Report xmlns=\"http://schemas.microsoft.com/sqlserver/reporting/2008/01/reportdefinition\" />"),
                        "rdlc", "dbo-Formatos")
                }));
                var contribuyente = (JObject)empresa["contribuyente"];
                // Merge overwrites only these four properties and keeps the rest of the
                // contribuyente.
                contribuyente.Merge(new JObject { ["rfc"] = "EPR010101AB1", ["razonSocial"] = "Empresa de Prueba SA de CV", ["idCompany"] = 1, ["idBranch"] = 1 });
                // An existing code is kept; only an empty one is replaced.
                if ((string)contribuyente["code"] == string.Empty)
                    contribuyente["code"] = "EMP-EPR010101AB1";
                Enviar(HttpMethod.Post, "api/contabilidad/empresas/update", empresa);

                var adam = (JObject)Enviar(HttpMethod.Get, "api/rh/empresas-adam/get-detail-id?itemID=" + IdEmpresaAdam, null);
                adam["banco"] = Id(Guardar("api/contabilidad/bancos/", new JObject { ["nombre"] = "Banamex", ["codigoFiscal"] = "002" }));
                Enviar(HttpMethod.Post, "api/rh/empresas-adam/update", adam);
                // Set only after every step succeeded. If an assertion throws, the next call
                // repeats the whole setup.
                timbra = true;
            }
        }

        private static JObject Archivo(byte[] contenido, string extension, string dueno)
        {
            // Content goes base64-encoded; owner selects the store the file goes to.
            return new JObject { ["_id"] = "", ["owner"] = dueno, ["contentType"] = "binary", ["extension"] = extension, ["content"] = Convert.ToBase64String(contenido) };
        }

        /// <summary>Ficha de cargo en borrador a Ana por un préstamo, a descontar en el periodo 11.</summary>
        public JObject Ficha(decimal importe)
        {
            // Only the concepto is created once under the lock. Every call still creates a new
            // ficha.
            lock (Candado)
                if (conceptoFicha == 0)
                    conceptoFicha = Id(Guardar("api/miratix.business.rh/conceptos-fichas/", new JObject
                    {
                        ["nombre"] = "Préstamo", ["mascaraCuenta"] = "1105-" + S + "-###", ["isEmpleado"] = true, ["afectador"] = "C"
                    }));
            // Starts from the API's blank ficha so fields the caller does not set keep their
            // defaults.
            var ficha = (JObject)Enviar(HttpMethod.Get, "api/rh/fichas-tit/create", null);
            ficha.Merge(new JObject
            {
                ["idEmpleado"] = IdAna, ["conceptoAdam"] = 105, ["compania"] = Compania, ["claseNomina"] = Clase, ["tipoNomina"] = TipoNomina, ["ejercicio"] = 2024,
                ["periodoDescontar"] = 11, ["totalCargo"] = importe, ["totalFicha"] = importe, ["descripcion"] = "Préstamo personal", ["tipo"] = "N",
                ["fechaPago"] = new DateTime(2024, 3, 15), ["idSucursal"] = 1,
                ["details"] = new JArray(new JObject { ["idConcepto"] = conceptoFicha, ["concepto"] = new JObject { ["identity"] = conceptoFicha }, ["importe"] = importe, ["state"] = "ADDED" })
            });
            return (JObject)Enviar(HttpMethod.Post, "api/rh/fichas-tit/update", ficha);
        }

        /// <summary>Solicitud de vacaciones de Ana en borrador, con los días que calcula el rango vacacional.</summary>
        public JObject Solicitud(DateTime inicio, DateTime fin)
        {
            // Dates go as yyyy-MM-dd. Regenerar and Manual are false.
            string rango = "?IdEmpleado=" + IdAna + "&FechaIni=" + inicio.ToString("yyyy-MM-dd") + "&FechaFin=" + fin.ToString("yyyy-MM-dd") + "&IdSucursal=1&Regenerar=false&Manual=false";
            var dias = (JArray)Enviar(HttpMethod.Get, "api/rh/solicitudes-vacacionales/calcular-rango-vacacional" + rango, null);
            // Every day returned is marked as new, so the save inserts them all.
            foreach (JObject d in dias)
                d["state"] = "ADDED";
            var solicitud = (JObject)Enviar(HttpMethod.Get, "api/rh/solicitudes-vacacionales/create", null);
            // totalDias is the number of day rows returned. A range returning 5 rows gives 5.
            solicitud.Merge(new JObject { ["idEmpleado"] = IdAna, ["fechaIni"] = inicio, ["fechaFin"] = fin, ["totalDias"] = dias.Count, ["idSucursal"] = 1, ["details"] = dias });
            return (JObject)Enviar(HttpMethod.Post, "api/rh/solicitudes-vacacionales/update", solicitud);
        }

        /// <summary>
        /// int.Parse throws if the variable holds a non-number.
        /// </summary>
        public static int PuertoChecador => int.Parse(Environment.GetEnvironmentVariable("MIRATIX_CHECADOR_PORT") ?? "8733");

        /// <summary>Una checada hecha en el reloj (el sustituto la guarda hasta que se descarga).</summary>
        public void Checar(string codigo, string fecha)
        {
            using (var http = new HttpClient())
            {
                // IP and Port 4370 must equal the reloj's direccionIp and puerto, or the checada
                // lands on another reloj.
                var cuerpo = new JObject { ["IP"] = Ip, ["Port"] = 4370, ["UserId"] = codigo, ["TransDate"] = fecha };
                HttpResponseMessage r = http.PostAsync("http://127.0.0.1:" + PuertoChecador + "/checar", new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json")).Result;
                // The response body becomes the assertion message on failure.
                Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>Alta de un catálogo con código propio en la empresa y sucursal 1.</summary>
        public JObject Guardar(string ruta, JObject campos)
        {
            // A code given by the caller is kept; otherwise an "R" code is generated.
            campos["code"] = campos["code"] ?? Codigo();
            // Company and branch are always overwritten with 1, whatever the caller sent.
            campos["idCompany"] = 1;
            campos["idBranch"] = 1;
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", campos);
        }

        /// <summary>
        /// "R" plus 8 uppercase hex characters: 9 characters.
        /// </summary>
        public string Codigo() => "R" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();

        public static int Id(JToken guardado) => (int)guardado["identity"];

        public JToken Enviar(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            string texto = Llamar(metodo, ruta, cuerpo, out bool bien);
            Assert.True(bien, ruta + ": " + texto);
            // An empty body yields null instead of a parse error.
            return texto == string.Empty ? null : JToken.Parse(texto);
        }

        /// <summary>El mensaje de error con que la API rechaza la llamada.</summary>
        public string Error(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            string texto = Llamar(metodo, ruta, cuerpo, out bool bien);
            Assert.False(bien, ruta + " debía fallar: " + texto);
            // Only valid when the failure body is JSON with an "error" field.
            return (string)JObject.Parse(texto)["error"];
        }

        private string Llamar(HttpMethod metodo, string ruta, JToken cuerpo, out bool bien)
        {
            var peticion = new HttpRequestMessage(metodo, ruta);
            if (cuerpo != null)
                peticion.Content = new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json");
            HttpResponseMessage r = C.SendAsync(peticion).Result;
            string texto = r.Content.ReadAsStringAsync().Result;
            // The API can answer 2xx with a body starting exactly with {"error"; that counts as a
            // failure too.
            bien = r.IsSuccessStatusCode && !(texto.StartsWith("{\"error\""));
            return texto;
        }

        /// <summary>
        /// Reads at least once, then once per second until the value is not default or the limit
        /// passes. With the 60-s default that is about 61 reads.
        /// </summary>
        public static T Esperar<T>(Func<T> leer, string que, int segundos = 60)
        {
            DateTime limite = DateTime.Now.AddSeconds(segundos);
            while (true)
            {
                T valor = leer();
                if (!Equals(valor, default(T)) || DateTime.Now > limite)
                {
                    // At the deadline a default value fails the test. For int, 0 counts as not
                    // reached.
                    Assert.False(Equals(valor, default(T)), "No se alcanzó a " + que);
                    return valor;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// NULL and no row both become 0, which Esperar treats as "not yet".
        /// </summary>
        public static int Escalar(string sql, params object[] valores) => Convert.ToInt32(Ejecutar(MiratixHost.ConnectionString(), sql, valores) ?? 0);

        public static void Sql(string sql, params object[] valores) => Ejecutar(MiratixHost.ConnectionString(), sql, valores);

        /// <summary>
        /// Sentencias de PostgreSQL sobre la base de ADAM de la empresa, por dblink desde la base principal (@c compañía, @k clase,
        /// @t tipo de nómina, @a y @l los trabajadores).
        /// </summary>
        public void Adam(string sql)
        {
            // The statement runs in the ADAM database through dblink_exec, using this empresa's
            // connection.
            Ejecutar(MiratixHost.ConnectionString(), "SELECT dblink_exec(ADAM.fxConexion(@p0), @p1)", new object[] { IdEmpresaAdam, DeADAM(sql) });
        }

        /// <summary>Cuántos renglones de la base de ADAM cumplen la condición (tabla y where en PostgreSQL).</summary>
        public int ContarEnADAM(string tablaYCondicion)
        {
            // The remote count must be a single int column to fit "t(x int)".
            return Convert.ToInt32(Ejecutar(MiratixHost.ConnectionString(), "SELECT * FROM dblink(ADAM.fxConexion(@p0), @p1) AS t(x int)",
                new object[] { IdEmpresaAdam, DeADAM("select count(*)::int from " + tablaYCondicion) }));
        }

        private string DeADAM(string sql)
        {
            // Plain text replacement: any "@c", "@k", "@t", "@a" or "@l" in the SQL becomes the
            // quoted code. The SQL must not use those sequences for anything else.
            return sql.Replace("@c", "'" + Compania + "'").Replace("@k", "'" + Clase + "'").Replace("@t", "'" + TipoNomina + "'")
                .Replace("@a", "'" + Ana + "'").Replace("@l", "'" + Luis + "'");
        }

        private static object Ejecutar(string cadena, string sql, object[] valores)
        {
            using (var cn = new SqlConnection(cadena))
            using (var cmd = new SqlCommand(sql, cn))
            {
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                cn.Open();
                object r = cmd.ExecuteScalar();
                // DBNull becomes null, so callers see one "no value" for NULL and no row.
                return r == DBNull.Value ? null : r;
            }
        }
    }
}

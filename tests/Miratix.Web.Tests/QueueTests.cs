using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Web.Tests
{
    /// <summary>
    /// El ejecutor de la cola (Kernel.Queue.QueueRunner) dentro del programa arrancado: toma los trabajos encolados
    /// por una ruta real, los ejecuta con la clase IQueueable de su origen y deja su estado (completado o error) en la
    /// cola; las programaciones (dbo.Schedules) encolan los trabajos de sus orígenes a su hora.
    /// </summary>
    [Collection("Host")]
    public class QueueTests : IDisposable
    {
        private const string Cola = "api/kernel/queue/";
        private const string Transpilador = "TRANSLATOR_TRANSPILER";
        private readonly HttpClient client;

        /// <summary>
        /// El ejecutor revisa la cola cada 15 s por omisión; en las pruebas cada 2 s (Program.cs lee
        /// "Cola:IntervaloSegundos" antes de construir el host, por eso va en el entorno).
        /// </summary>
        [ModuleInitializer]
        internal static void IntervaloDeLaCola()
        {
            if (Environment.GetEnvironmentVariable("Cola__IntervaloSegundos") == null)
                Environment.SetEnvironmentVariable("Cola__IntervaloSegundos", "2");
        }

        public QueueTests(MiratixHost host)
        {
            client = host.Entrar();
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private JToken Leer(string ruta)
        {
            HttpResponseMessage r = client.GetAsync(ruta).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + cuerpo);
            return JToken.Parse(cuerpo);
        }

        private JToken Enviar(string ruta, JObject cuerpo)
        {
            HttpResponseMessage r = client.PostAsync(ruta, new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json")).Result;
            string respuesta = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            return JToken.Parse(respuesta);
        }

        /// <summary>
        /// Espera (con límite) a que la condición se cumpla; devuelve el último valor leído.
        /// </summary>
        private static T Esperar<T>(Func<T> leer, Func<T, bool> listo, TimeSpan limite, string que)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            T valor = leer();
            while (!listo(valor))
            {
                Assert.True(reloj.Elapsed < limite, "No pasó en " + limite.TotalSeconds + " s: " + que + ". Último: " + valor);
                Thread.Sleep(500);
                valor = leer();
            }
            return valor;
        }

        /// <summary>
        /// El origen TRANSLATOR_TRANSPILER de la semilla (clase Miratix.Business.Translator.JobTranspiler): sus reintentos permitidos.
        /// </summary>
        private int OrigenTranspilador()
        {
            return (int)Leer(Cola + "job-sources/get-detail-code?idBranch=0&code=" + Transpilador)["maxReintentos"];
        }

        /// <summary>
        /// Encola un transpilado por la ruta de Tesorería (el único trabajo que una ruta encola y devuelve su ID).
        /// Su conjunto de entrada no tiene driver: al ejecutarse, el transpilador falla al cargar el driver 0.
        /// </summary>
        private int EncolarTranspilado()
        {
            var formato = new JObject
            {
                ["transpiler"] = new JObject { ["datasetInput"] = new JObject { ["parameters"] = new JArray(), ["fields"] = new JArray() } },
                ["file"] = new JObject { ["originalFileName"] = "estado.txt" }
            };
            int id = (int)Enviar("api/tesoreria/estados-cuenta-bancarios/encolar-transpiler", formato);
            Assert.True(id > 0);
            return id;
        }

        private JObject Trabajo(int id)
        {
            return (JObject)Leer(Cola + "job/get-detail-id?itemID=" + id);
        }

        [Fact]
        public void TrabajoEncolado_SeEjecutaYGuardaSuErrorSinPasarLosReintentos()
        {
            int reintentos = OrigenTranspilador();
            int id = EncolarTranspilado();

            JObject trabajo = Esperar(() => Trabajo(id), t => (int)t["errorCount"] > reintentos,
                TimeSpan.FromSeconds(60), "el trabajo " + id + " se ejecuta");
            Assert.False((bool)trabajo["completed"]);
            Assert.Equal("Error al cargar información del caché del elmento (0)", (string)trabajo["errorMessage"]);
            Assert.Equal(Transpilador, (string)trabajo["source"]["code"]);

            // Agotados los reintentos del origen, ya no se toma otra vez
            Thread.Sleep(TimeSpan.FromSeconds(6));
            Assert.Equal(reintentos + 1, (int)Trabajo(id)["errorCount"]);
        }

        [Fact]
        public void Reset_VuelveAEjecutarUnTrabajoConError()
        {
            int reintentos = OrigenTranspilador();
            int id = EncolarTranspilado();
            JObject fallido = Esperar(() => Trabajo(id), t => (int)t["errorCount"] > reintentos,
                TimeSpan.FromSeconds(60), "el trabajo " + id + " se ejecuta");
            DateTimeOffset primerInicio = (DateTimeOffset)fallido["startDate"];

            HttpResponseMessage r = client.PutAsync(Cola + "job/reset?jobID=" + id, null).Result;
            Assert.True(r.IsSuccessStatusCode, r.Content.ReadAsStringAsync().Result);

            JObject otraVez = Esperar(() => Trabajo(id),
                t => (DateTimeOffset)t["startDate"] > primerInicio && (int)t["errorCount"] > reintentos,
                TimeSpan.FromSeconds(60), "el trabajo " + id + " se ejecuta otra vez");
            Assert.Equal(reintentos + 1, (int)otraVez["errorCount"]);
            Assert.Equal("Error al cargar información del caché del elmento (0)", (string)otraVez["errorMessage"]);
        }

        /// <summary>
        /// Una programación diaria a hora fija, ligada al origen KERNEL_BROADCAST (seed.sql), encola a esa hora un
        /// trabajo de JobBroadcast (referencia yyyyMMddHHmm + Id de la programación) que se ejecuta y se completa.
        /// Ninguna ruta liga programaciones con orígenes: la liga (dbo.JobSchedules) se escribe por SQL.
        /// </summary>
        [Fact]
        public void Programacion_EncolaASuHoraYElTrabajoSeCompleta()
        {
            DateTimeOffset ahora = DateTimeOffset.Now;
            DateTimeOffset hora = new DateTimeOffset(ahora.Year, ahora.Month, ahora.Day, ahora.Hour, ahora.Minute, 0, ahora.Offset).AddMinutes(1);

            string codigo = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);
            EncolaYCompleta(new JObject
            {
                ["code"] = codigo, ["idCompany"] = 1, ["idBranch"] = 1, ["nombre"] = "Prueba " + codigo,
                ["frecuencia"] = "D", ["intervaloFrecuencia"] = 1, ["fechaIni"] = ahora.Date,
                ["evaluarHoraEjecucion"] = true, ["horaEjecucion"] = hora
            }, hora, "la programación ");
        }

        /// <summary>
        /// Una programación semanal que empezó ayer y marca sólo el día de hoy encola hoy a su hora: la semana se recorre
        /// día por día, no sólo en el día de la semana de la fecha de inicio.
        /// </summary>
        [Fact]
        public void ProgramacionSemanal_EncolaEnOtroDiaMarcadoDeLaSemana()
        {
            DateTimeOffset ahora = DateTimeOffset.Now;
            DateTimeOffset hora = new DateTimeOffset(ahora.Year, ahora.Month, ahora.Day, ahora.Hour, ahora.Minute, 0, ahora.Offset).AddMinutes(1);
            string[] dias = { "domingo", "lunes", "martes", "miercoles", "jueves", "viernes", "sabado" };

            string codigo = "S" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var programacion = new JObject
            {
                ["code"] = codigo, ["idCompany"] = 1, ["idBranch"] = 1, ["nombre"] = "Prueba semanal " + codigo,
                ["frecuencia"] = "S", ["intervaloFrecuencia"] = 1, ["fechaIni"] = ahora.Date.AddDays(-1),
                ["evaluarHoraEjecucion"] = true, ["horaEjecucion"] = hora
            };
            foreach (string dia in dias)
                programacion[dia] = dia == dias[(int)hora.DayOfWeek];
            EncolaYCompleta(programacion, hora, "la programación semanal ");
        }

        /// <summary>
        /// Guarda la programación, la liga al origen KERNEL_BROADCAST y espera que encole a su hora un trabajo que se
        /// completa sin errores; al final la borra.
        /// </summary>
        private void EncolaYCompleta(JObject programacion, DateTimeOffset hora, string descripcion)
        {
            int idOrigen = (int)Leer(Cola + "job-sources/get-detail-code?idBranch=0&code=KERNEL_BROADCAST")["identity"];
            int idSchedule = (int)Enviar(Cola + "schedules/update", programacion)["identity"];
            try
            {
                using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
                using (var cmd = new SqlCommand("INSERT INTO dbo.JobSchedules (IdSchedule, IdJobOrigen) VALUES (@IdSchedule, @IdJobOrigen)", cn))
                {
                    cmd.Parameters.AddWithValue("@IdSchedule", idSchedule);
                    cmd.Parameters.AddWithValue("@IdJobOrigen", idOrigen);
                    cn.Open();
                    cmd.ExecuteNonQuery();
                }

                string referencia = hora.ToString("yyyyMMddHHmm") + idSchedule;
                string ruta = Cola + "job-sources/job-list-tag?sourceTag=KERNEL_BROADCAST&fechaInicial=" +
                    Uri.EscapeDataString(hora.AddMinutes(-1).ToString("o")) + "&fechaFinal=" + Uri.EscapeDataString(hora.AddMinutes(5).ToString("o"));
                JToken trabajo = Esperar(() => ((JArray)Leer(ruta)).FirstOrDefault(j => (string)j["referencia"] == referencia),
                    j => j != null && (bool)j["completado"],
                    hora - DateTimeOffset.Now + TimeSpan.FromSeconds(45), descripcion + idSchedule + " encola y completa " + referencia);
                Assert.Equal(0, (int)trabajo["cantidadErrores"]);
            }
            finally
            {
                client.DeleteAsync(Cola + "schedules/delete?itemID=" + idSchedule).Wait();
            }
        }

        /// <summary>
        /// Un trabajo de KERNEL_BROADCAST encolado (dbo.JobQueueINS, como lo encola una programación) se completa, y las
        /// listas de la cola por etiqueta y por origen lo muestran con sus horas de inicio y de término.
        /// </summary>
        [Fact]
        public void TrabajoCompletado_LasListasMuestranSusHoras()
        {
            int idOrigen = (int)Leer(Cola + "job-sources/get-detail-code?idBranch=0&code=KERNEL_BROADCAST")["identity"];
            int id;
            using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
            using (var cmd = new SqlCommand("dbo.JobQueueINS", cn) { CommandType = System.Data.CommandType.StoredProcedure })
            {
                cmd.Parameters.Add("@IdJobQueue", System.Data.SqlDbType.Int).Direction = System.Data.ParameterDirection.InputOutput;
                cmd.Parameters["@IdJobQueue"].Value = 0;
                cmd.Parameters.AddWithValue("@IdJobOrigen", idOrigen);
                cmd.Parameters.AddWithValue("@Referencia", "L" + Guid.NewGuid().ToString("N").Substring(0, 8));
                cn.Open();
                cmd.ExecuteNonQuery();
                id = (int)cmd.Parameters["@IdJobQueue"].Value;
            }
            JObject trabajo = Esperar(() => Trabajo(id), t => (bool)t["completed"], TimeSpan.FromSeconds(60), "el trabajo " + id + " se completa");

            string periodo = "&fechaInicial=" + Uri.EscapeDataString(DateTimeOffset.Now.AddHours(-1).ToString("o")) +
                "&fechaFinal=" + Uri.EscapeDataString(DateTimeOffset.Now.AddHours(1).ToString("o"));
            foreach (string lista in new[] { "job-list-tag?sourceTag=KERNEL_BROADCAST", "job-list-id?idJobOrigen=" + idOrigen })
            {
                JToken item = ((JArray)Leer(Cola + "job-sources/" + lista + periodo)).Single(j => (int)j["id"] == id);
                Assert.True((bool)item["completado"]);
                Assert.Equal((DateTimeOffset)trabajo["startDate"], (DateTimeOffset)item["fechaInicio"]);
                Assert.Equal((DateTimeOffset)trabajo["completedDate"], (DateTimeOffset)item["fechaCompletado"]);
                Assert.True((DateTimeOffset)item["fechaInicio"] > DateTimeOffset.Now.AddHours(-1));
            }
        }
    }
}

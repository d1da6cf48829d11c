using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Custom.Tests
{
    /// <summary>
    /// Lo común de las pruebas de las partes custom: llamadas a la API con la sesión, SQL directo a la base (los datos que
    /// dejan Dorrivan, ADAM o el SAT, que ninguna ruta escribe) y la cola de trabajos.
    /// </summary>
    internal static class CustomEntorno
    {
        /// <summary>La cola se revisa cada 2 s en las pruebas (Program.cs lee "Cola:IntervaloSegundos" al arrancar).</summary>
        [ModuleInitializer]
        internal static void IntervaloDeLaCola()
        {
            if (Environment.GetEnvironmentVariable("Cola__IntervaloSegundos") == null)
                Environment.SetEnvironmentVariable("Cola__IntervaloSegundos", "2");
        }

        public static string Codigo(string prefijo)
        {
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
        }

        public static JToken Leer(HttpClient c, string ruta)
        {
            HttpResponseMessage r = c.GetAsync(ruta).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + cuerpo);
            return cuerpo == string.Empty ? null : JToken.Parse(cuerpo);
        }

        public static JToken Enviar(HttpClient c, string ruta, JToken cuerpo)
        {
            HttpResponseMessage r = c.PostAsync(ruta, new StringContent(cuerpo?.ToString() ?? "{}", Encoding.UTF8, "application/json")).Result;
            string respuesta = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            return respuesta == string.Empty ? null : JToken.Parse(respuesta);
        }

        public static object Sql(string sentencia, params (string, object)[] parametros)
        {
            using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
            using (var cmd = new SqlCommand(sentencia, cn))
            {
                foreach (var (nombre, valor) in parametros)
                    cmd.Parameters.AddWithValue(nombre, valor);
                cn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Encola un trabajo del origen dado como lo encola quien lo programa (dbo.JobQueueINS) y espera a que termine.</summary>
        public static JObject Ejecutar(HttpClient c, string origen, string parametros)
        {
            int idOrigen = (int)Leer(c, "api/kernel/queue/job-sources/get-detail-code?idBranch=0&code=" + origen)["identity"];
            int id;
            using (var cn = new SqlConnection(Environment.GetEnvironmentVariable("DataSources__0__ConnectionString")))
            using (var cmd = new SqlCommand("dbo.JobQueueINS", cn) { CommandType = CommandType.StoredProcedure })
            {
                cmd.Parameters.Add("@IdJobQueue", SqlDbType.Int).Direction = ParameterDirection.InputOutput;
                cmd.Parameters["@IdJobQueue"].Value = 0;
                cmd.Parameters.AddWithValue("@IdJobOrigen", idOrigen);
                cmd.Parameters.AddWithValue("@Referencia", Codigo("P"));
                cmd.Parameters.AddWithValue("@Parametros", parametros);
                cn.Open();
                cmd.ExecuteNonQuery();
                id = (int)cmd.Parameters["@IdJobQueue"].Value;
            }
            return Trabajo(c, id);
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

        public static void Completo(JObject trabajo)
        {
            Assert.True((bool)trabajo["completed"], (string)trabajo["errorMessage"]);
        }
    }
}

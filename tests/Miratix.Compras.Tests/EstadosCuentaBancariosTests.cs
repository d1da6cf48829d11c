using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Miratix.Business.Translator;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Importación de un estado de cuenta bancario como la hace el programa: la pantalla manda el archivo del banco con el
    /// transpilador y su conjunto de entrada a api/tesoreria/estados-cuenta-bancarios/encolar-transpiler
    /// (EstadoCuentaBancarioService.EncolarTranspiler lo pone en base64 en FileContent y encola TRANSLATOR_TRANSPILER); el
    /// ejecutor de la cola corre JobTranspiler, que lee el archivo con el driver del conjunto (FileSystemDriver, delimitado)
    /// y entrega la tabla a EstadoCuentaBBV (columnas por posición: cuenta, fecha, referencia, concepto, retiros, depósitos),
    /// que guarda el documento Treasury.EstadosCuentaBancarios con un renglón por movimiento. La pantalla sigue el trabajo
    /// por transpiler-status y abre el documento por get-detail.
    /// </summary>
    [Collection("Host")]
    public class EstadosCuentaBancariosTests : IDisposable
    {
        private const string Ruta = "api/tesoreria/estados-cuenta-bancarios/";
        private const string Encabezado = "Cuenta,Fecha,Referencia,Concepto,Retiros,Depositos\n";
        private readonly HttpClient client;
        private readonly Guid sessionID;

        /// <summary>
        /// El ejecutor revisa la cola cada 15 s por omisión; en estas pruebas cada 2 s (Program.cs lee
        /// "Cola:IntervaloSegundos" antes de construir el host, por eso va en el entorno).
        /// </summary>
        [ModuleInitializer]
        internal static void IntervaloDeLaCola()
        {
            if (Environment.GetEnvironmentVariable("Cola__IntervaloSegundos") == null)
                Environment.SetEnvironmentVariable("Cola__IntervaloSegundos", "2");
        }

        public EstadosCuentaBancariosTests(MiratixHost host)
        {
            client = host.Entrar();
            sessionID = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
        }

        public void Dispose()
        {
            client.Dispose();
        }

        private static string Codigo(string prefijo)
        {
            return prefijo + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private JToken Enviar(string ruta, JObject cuerpo)
        {
            HttpResponseMessage r = client.PostAsync(ruta, new StringContent(cuerpo.ToString(), Encoding.UTF8, "application/json")).Result;
            string respuesta = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            return JToken.Parse(respuesta);
        }

        private JObject Leer(string ruta)
        {
            HttpResponseMessage r = client.GetAsync(ruta).Result;
            string cuerpo = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + cuerpo);
            return JObject.Parse(cuerpo);
        }

        private JObject Ensamblado(string nombre, string ensamblado)
        {
            return (JObject)Enviar("api/kernel/custom/ensamblados/update", new JObject
            {
                ["code"] = Codigo("E"), ["idCompany"] = 1, ["idBranch"] = 1, ["nombre"] = nombre, ["assemblyName"] = ensamblado
            });
        }

        /// <summary>
        /// El transpilador del estado de cuenta como lo carga la pantalla (get-detail-id, con su ensamblado custom) y su
        /// conjunto de entrada: archivo delimitado por comas, seis campos por posición desde el renglón 2 (el 1 es el
        /// encabezado del banco) y los parámetros que lee EstadoCuentaBBV.
        /// </summary>
        private JObject TranspiladorBBV(int idCuentaBancaria)
        {
            // Los drivers no tienen ruta: se registran con su fachada.
            int idDriver = new DriverFacade().Update(sessionID, new DriverInfo
            {
                Code = Codigo("D"), Nombre = "Delimitado", IdEnsamblado = (int)Ensamblado("Translator", "Miratix.Business.Translator")["identity"], Clase = "Miratix.Business.Translator.FileSystemDriver", IdCompany = 1, IdBranch = 1
            }).Identity;
            JObject tesoreria = Ensamblado("Tesorería", "Miratix.Business.Tesoreria");
            int idTranspilador = (int)Enviar("api/translator/transpilers/update", new JObject
            {
                ["code"] = Codigo("T"), ["nombre"] = "Estado de cuenta BBV", ["idCompany"] = 1, ["idBranch"] = 1,
                ["idEnsambladoCustom"] = tesoreria["identity"], ["customClass"] = "Miratix.Business.Tesoreria.EstadoCuentaBBV"
            })["identity"];

            JObject transpilador = Leer("api/translator/transpilers/get-detail-id?itemID=" + idTranspilador);
            var campos = new JArray();
            string[] nombres = { "Cuenta", "Fecha", "Referencia", "Concepto", "Retiros", "Depositos" };
            for (int i = 0; i < nombres.Length; i++)
                campos.Add(new JObject { ["name"] = nombres[i], ["orderColumn"] = i + 1, ["startRow"] = 2 });
            transpilador["datasetInput"] = new JObject
            {
                ["idDriver"] = idDriver,
                ["fields"] = campos,
                ["parameters"] = new JArray
                {
                    new JObject { ["field"] = "FileContent", ["value"] = "" },
                    new JObject { ["field"] = "Delimiter", ["value"] = "," },
                    new JObject { ["field"] = "IdCuentaBancaria", ["value"] = idCuentaBancaria.ToString(), ["defaultValue"] = "" },
                    // Parámetro oculto: sin valor tecleado, toma su valor por omisión.
                    new JObject { ["field"] = "IdSucursal", ["value"] = "", ["defaultValue"] = "1", ["hidden"] = true },
                }
            };
            return transpilador;
        }

        /// <summary>
        /// Manda el archivo (como lo lee el navegador: data URL) y devuelve el ID del trabajo encolado.
        /// </summary>
        private int Importar(JObject transpilador, string archivo)
        {
            string contenido = "data:text/csv;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(archivo));
            int idLote = (int)Enviar(Ruta + "encolar-transpiler", new JObject
            {
                ["idTranspiler"] = transpilador["identity"],
                ["transpiler"] = transpilador,
                ["file"] = new JObject { ["_id"] = "", ["originalFileName"] = "estado-bbv.csv", ["content"] = contenido }
            });
            Assert.True(idLote > 0);
            return idLote;
        }

        /// <summary>
        /// Sigue el trabajo por transpiler-status hasta que termina (completado o con error).
        /// </summary>
        private JObject Terminado(int idLote)
        {
            Stopwatch reloj = Stopwatch.StartNew();
            while (true)
            {
                JObject trabajo = (JObject)Enviar(Ruta + "transpiler-status?idLote=" + idLote, new JObject());
                if ((bool)trabajo["completed"] || (int)trabajo["errorCount"] > 0)
                    return trabajo;
                Assert.True(reloj.Elapsed < TimeSpan.FromSeconds(60), "El trabajo " + idLote + " no terminó en 60 s");
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Los estados de cuenta guardados para la cuenta bancaria (ninguna ruta los busca por cuenta).
        /// </summary>
        private static string[] EstadosDeLaCuenta(int idCuentaBancaria)
        {
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                var sentencia = new SentenceSQL("SELECT IdEstadoCuentaBancario FROM Treasury.EstadosCuentaBancarios WHERE IdCuentaBancaria = @IdCuentaBancaria", conexion);
                sentencia.Parameters.Add("@IdCuentaBancaria", DbType.Int32).Value = idCuentaBancaria;
                return sentencia.GetTable().Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
        }

        private static int CuentaBancaria()
        {
            return new Random().Next(100000, int.MaxValue);
        }

        [Fact]
        public void Importar_GuardaUnRenglonPorMovimientoConSusCargosYAbonos()
        {
            int idCuenta = CuentaBancaria();
            JObject transpilador = TranspiladorBBV(idCuenta);
            // Como lo exporta el banco: del más reciente al más antiguo; cada movimiento es un retiro o un depósito y la
            // otra columna va vacía.
            string archivo = Encabezado +
                "0112345678,2024-01-20,CH-0042,PAGO CHEQUE 42,1500.00,\n" +
                "0112345678,2024-01-18,SPEI-9931,DEPOSITO SPEI CLIENTE,,2300.50\n" +
                "0112345678,2024-01-16,,COMISION MANEJO DE CUENTA,12.75,\n" +
                "0112345678,2024-01-15,DEP-77,DEPOSITO EN EFECTIVO,,1000\n";

            JObject trabajo = Terminado(Importar(transpilador, archivo));
            Assert.True((bool)trabajo["completed"], (string)trabajo["errorMessage"]);

            string idEstado = Assert.Single(EstadosDeLaCuenta(idCuenta));
            JObject estado = Leer(Ruta + "get-detail?documentID=" + idEstado);
            Assert.Equal(1, (int)estado["status"]);
            Assert.Equal(1, (int)estado["idSucursal"]);
            Assert.Equal(idCuenta, (int)estado["idCuentaBancaria"]);
            // Se afecta al importarse (EstadoCuentaBancarioInfo redeclara FechaAfectacion: sin valor quedaba en el año 1).
            Assert.True(DateTimeOffset.Now - (DateTimeOffset)estado["fechaAfectacion"] < TimeSpan.FromHours(1), (string)estado["fechaAfectacion"]);
            // El periodo del estado va del movimiento más antiguo al más reciente, sin importar el orden del archivo.
            Assert.Equal(new DateTime(2024, 1, 15), (DateTime)estado["fechaPrimerMovimiento"]);
            Assert.Equal(new DateTime(2024, 1, 20), (DateTime)estado["fechaUltimoMovimiento"]);

            JArray renglones = (JArray)estado["details"];
            Assert.Equal(new[] { "PAGO CHEQUE 42", "DEPOSITO SPEI CLIENTE", "COMISION MANEJO DE CUENTA", "DEPOSITO EN EFECTIVO" },
                renglones.Select(d => (string)d["concepto"]).ToArray());
            Assert.Equal(new[] { "CH-0042", "SPEI-9931", "", "DEP-77" }, renglones.Select(d => (string)d["referencia"]).ToArray());
            Assert.Equal(new DateTime(2024, 1, 18), (DateTime)renglones[1]["fechaMovimiento"]);
            // Una celda vacía es importe 0.
            Assert.Equal(new[] { 1500m, 0m, 12.75m, 0m }, renglones.Select(d => (decimal)d["importeRetiros"]).ToArray());
            Assert.Equal(new[] { 0m, 2300.50m, 0m, 1000m }, renglones.Select(d => (decimal)d["importeDepositos"]).ToArray());
            Assert.Equal(2, (int)estado["totalRetiros"]);
            Assert.Equal(1512.75m, (decimal)estado["importeRetiros"]);
            Assert.Equal(2, (int)estado["totalDepositos"]);
            Assert.Equal(3300.50m, (decimal)estado["importeDepositos"]);
        }

        [Fact]
        public void Importar_ArchivoSinMovimientosOConUnaFechaIlegible_FallaSinGuardarNada()
        {
            int sinMovimientos = CuentaBancaria();
            int fechaIlegible = CuentaBancaria();
            int loteVacio = Importar(TranspiladorBBV(sinMovimientos), Encabezado);
            // Una fecha ilegible no detiene la lectura del renglón (queda en la fecha mínima), pero el documento no se puede
            // guardar con ella: la importación entera se deshace, también los renglones buenos.
            int loteFecha = Importar(TranspiladorBBV(fechaIlegible), Encabezado +
                "0112345678,2024-01-20,CH-0042,PAGO CHEQUE 42,1500.00,\n" +
                "0112345678,SALDO AL CORTE,,,,\n");

            JObject vacio = Terminado(loteVacio);
            Assert.False((bool)vacio["completed"]);
            Assert.Equal("Conjunto de datos vacío", (string)vacio["errorMessage"]);

            JObject fecha = Terminado(loteFecha);
            Assert.False((bool)fecha["completed"]);
            Assert.StartsWith("Error al actualizar la información del documento", (string)fecha["errorMessage"]);

            Assert.Empty(EstadosDeLaCuenta(sinMovimientos));
            Assert.Empty(EstadosDeLaCuenta(fechaIlegible));
        }
    }
}

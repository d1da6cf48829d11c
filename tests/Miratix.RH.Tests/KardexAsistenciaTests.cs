using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using Miratix.Business.RH;
using Miratix.Data;
using Miratix.Kernel.Search;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Estatus del día en el kárdex de asistencia (KardexAsistenciaService.Generar, como lo llama la evaluación del
    /// kárdex): asistencia "A", retardo "R", falta "F" o descanso "D" según el periodo de trabajo y la checada. Cada
    /// prueba trabaja en una transacción que se deshace al final, con un empleado al azar.
    /// </summary>
    [Collection("Host")]
    public class KardexAsistenciaTests : IDisposable
    {
        private readonly IDbConnection conexion;
        private readonly IDbTransaction transaccion;
        private readonly KardexAsistenciaService service;
        private readonly Guid sessionID;
        private readonly int idEmpleado = new Random().Next(1000000, int.MaxValue);

        public KardexAsistenciaTests(MiratixHost host)
        {
            using (HttpClient client = host.Entrar())
                sessionID = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
            conexion = DataServices.OpenConnection();
            transaccion = DataServices.BeginTransaction(conexion);
            service = new KardexAsistenciaService(sessionID, conexion, transaccion);
        }

        public void Dispose()
        {
            transaccion.Rollback();
            DataServices.CloseConnection(conexion);
        }

        /// <summary>
        /// Horario de 09:00 a 18:00 (480 minutos) con las tolerancias dadas en minutos.
        /// </summary>
        private static PeriodoTrabajoInfo Periodo(int? retardo, int? falta, string tipoEvaluacion = "")
        {
            return new PeriodoTrabajoInfo
            {
                ID = 41, IdHorario = 7, Entrada = new DateTime(1900, 1, 1, 9, 0, 0), Salida = new DateTime(1900, 1, 1, 18, 0, 0),
                Retardo = retardo, Falta = falta, TiempoLaboral = 480, TipoEvaluacion = tipoEvaluacion
            };
        }

        private static ChecadaInfo Checada(DateTime dia, string entrada, string salida = "18:00", int tiempoLaborado = 480)
        {
            return new ChecadaInfo
            {
                Fecha = dia,
                Entrada = entrada == null ? (DateTime?)null : dia.Add(TimeSpan.Parse(entrada)),
                Salida = salida == null ? (DateTime?)null : dia.Add(TimeSpan.Parse(salida)),
                TiempoLaborado = tiempoLaborado
            };
        }

        /// <summary>
        /// Genera el día y lo relee de la base: el estatus decidido es el que queda guardado.
        /// </summary>
        private string Estatus(DateTime dia, PeriodoTrabajoInfo periodo, ChecadaInfo checada, bool regenerar = false, bool descanso = false)
        {
            KardexAsistenciaInfo generado = service.Generar(dia, idEmpleado, periodo, checada, regenerar, descanso);
            KardexAsistenciaInfo guardado = service.GetKardexAsistenciaEmpleado(dia, idEmpleado);
            Assert.Equal(generado.ID, guardado.ID);
            Assert.Equal(generado.Estatus, guardado.Estatus);
            return guardado.Estatus;
        }

        [Fact]
        public void EntradaDespuesDeLaToleranciaDeRetardoEsRetardoYDespuesDeLaDeFaltaEsFalta()
        {
            var dia = new DateTime(2024, 3, 4);
            PeriodoTrabajoInfo periodo = Periodo(10, 30);

            Assert.Equal("A", Estatus(dia, periodo, Checada(dia, "09:05")));
            Assert.Equal("A", Estatus(dia.AddDays(1), periodo, Checada(dia.AddDays(1), "09:10")));
            Assert.Equal("R", Estatus(dia.AddDays(2), periodo, Checada(dia.AddDays(2), "09:15")));
            Assert.Equal("R", Estatus(dia.AddDays(3), periodo, Checada(dia.AddDays(3), "09:30")));
            Assert.Equal("F", Estatus(dia.AddDays(4), periodo, Checada(dia.AddDays(4), "09:40")));

            // Sin tolerancia de retardo cualquier minuto tarde es retardo; sin tolerancia de falta, es falta.
            Assert.Equal("R", Estatus(dia.AddDays(7), Periodo(null, 30), Checada(dia.AddDays(7), "09:01")));
            Assert.Equal("F", Estatus(dia.AddDays(8), Periodo(10, null), Checada(dia.AddDays(8), "09:05")));
        }

        [Fact]
        public void ChecadasIncompletasTiposDeEvaluacionYDescanso()
        {
            var dia = new DateTime(2024, 4, 1);
            PeriodoTrabajoInfo periodo = Periodo(10, 30);

            // Entrada a tiempo sin checada de salida, o comida iniciada sin terminar: falta.
            Assert.Equal("F", Estatus(dia, periodo, Checada(dia, "09:00", salida: null)));
            ChecadaInfo comida = Checada(dia.AddDays(1), "09:00");
            comida.ComidaInicio = dia.AddDays(1).AddHours(14);
            Assert.Equal("F", Estatus(dia.AddDays(1), periodo, comida));

            // NO_EVALUAR_SALIDA: sólo cuenta que haya entrada, aunque llegue tarde y no salga.
            Assert.Equal("A", Estatus(dia.AddDays(2), Periodo(10, 30, "NO_EVALUAR_SALIDA"), Checada(dia.AddDays(2), "09:50", salida: null)));
            Assert.Equal("F", Estatus(dia.AddDays(3), Periodo(10, 30, "NO_EVALUAR_SALIDA"), Checada(dia.AddDays(3), null, salida: null)));

            // EVALUAR_CON_ENTRADA: la entrada a tiempo con menos tiempo laborado que la jornada es falta.
            Assert.Equal("F", Estatus(dia.AddDays(4), Periodo(10, 30, "EVALUAR_CON_ENTRADA"), Checada(dia.AddDays(4), "09:00", "14:00", 300)));
            Assert.Equal("A", Estatus(dia.AddDays(7), Periodo(10, 30, "EVALUAR_CON_ENTRADA"), Checada(dia.AddDays(7), "09:00", "18:00", 480)));

            // Día de descanso, o periodo sin horario: "D" sin periodo, sin evaluar la checada.
            KardexAsistenciaInfo descanso = service.Generar(dia.AddDays(5), idEmpleado, null, null, false, true);
            Assert.Equal("D", descanso.Estatus);
            Assert.Equal(0, descanso.IdPeriodoTrabajo);
            PeriodoTrabajoInfo sinHorario = Periodo(10, 30);
            sinHorario.IdHorario = 0;
            Assert.Equal("D", Estatus(dia.AddDays(6), sinHorario, Checada(dia.AddDays(6), null, salida: null)));
        }

        [Fact]
        public void DiaManualSeConservaAlRegenerarYElAutomaticoNoSeDuplica()
        {
            var dia = new DateTime(2024, 5, 6);
            KardexAsistenciaInfo vacaciones = service.Update(new KardexAsistenciaInfo
            {
                Fecha = dia, IdEmpleado = idEmpleado, Manual = true, Estatus = "V", Observaciones = "Vacaciones"
            });

            KardexAsistenciaInfo regenerado = service.Generar(dia, idEmpleado, Periodo(10, 30), Checada(dia, "09:40"), true);

            Assert.Equal(vacaciones.ID, regenerado.ID);
            Assert.Equal("V", service.GetKardexAsistenciaEmpleado(dia, idEmpleado).Estatus);

            // Sin regenerar, el día ya generado se devuelve tal cual aunque la checada cambie.
            KardexAsistenciaInfo primero = service.Generar(dia.AddDays(1), idEmpleado, Periodo(10, 30), Checada(dia.AddDays(1), "09:15"));
            KardexAsistenciaInfo segundo = service.Generar(dia.AddDays(1), idEmpleado, Periodo(10, 30), Checada(dia.AddDays(1), "09:00"));
            Assert.Equal(primero.ID, segundo.ID);
            Assert.Equal("R", segundo.Estatus);
        }

        /// <summary>
        /// Dos evaluaciones del kárdex que cubren el mismo día caben en una página de la búsqueda por fecha
        /// (EvaluacionKardexFacade.GetNumberOfPages), aunque sean dos registros.
        /// </summary>
        [Fact]
        public void NumeroDePaginasDeLaBusquedaDeEvaluacionesNoEsElDeRegistros()
        {
            var dia = new DateTime(1950, 1, 1).AddDays(new Random().Next(10000));
            Evaluaciones("INSERT INTO RH.EvaluacionesKardex (FechaIni, FechaFin, IdSucursal) VALUES (@Dia, @Dia, 1), (@Dia, @Dia, 1)", dia);
            try
            {
                var condiciones = new SearchConditionCollection { new SearchCondition { Field = "fecha", Value = dia, ValueType = typeof(DateTime) } };
                var facade = new EvaluacionKardexFacade();
                Assert.Equal(2, facade.GetTotalRecords(sessionID, 1, condiciones));
                Assert.Equal(1, facade.GetNumberOfPages(sessionID, 1, condiciones));
            }
            finally
            {
                Evaluaciones("DELETE FROM RH.EvaluacionesKardex WHERE FechaIni = @Dia", dia);
            }
        }

        /// <summary>Fuera de la transacción de la prueba: la fachada lee con su propia conexión.</summary>
        private static void Evaluaciones(string sentencia, DateTime dia)
        {
            IDbConnection otra = DataServices.OpenConnection();
            try
            {
                var sql = new SentenceSQL(sentencia, otra);
                sql.Parameters.Add("@Dia", DbType.Date).Value = dia;
                sql.Execute();
            }
            finally
            {
                DataServices.CloseConnection(otra);
            }
        }
    }
}

/*
 * Tests the facade lookups that return the provisional ISR tariff bracket and the employment
 * subsidy bracket for an amount. A random company id isolates the inserted rows, and Dispose
 * deletes that company's rows from both tables. Ejecutar runs SQL on its own connection, binding
 * @IdCompania and then @V0, @V1 and so on from its decimal arguments in order.
 */
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using Miratix.Business.RH;
using Miratix.Data;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Importes de la cédula de finiquito que salen de la base principal: el renglón de la tarifa de pagos
    /// provisionales (ISR) y del subsidio al empleo que corresponde a un importe (CedulaFiniquitoFacade, como lo
    /// piden get-tarifa-provicional y get-subsidio-empleo). El resto de los importes de LoadIngresoInformacion
    /// sale de la base ADAM de la compañía, que no se tiene aquí.
    /// </summary>
    [Collection("Host")]
    public class CedulaFiniquitoTests : IDisposable
    {
        private readonly Guid sessionID;
        /// <summary>
        /// The id is random between 1,000,000 and int.MaxValue - 1, which makes it unlikely to
        /// match seeded companies or rows from another run.
        /// </summary>
        private readonly int idCompania = new Random().Next(1000000, int.MaxValue);

        public CedulaFiniquitoTests(MiratixHost host)
        {
            using (HttpClient client = host.Entrar())
                sessionID = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
        }

        public void Dispose()
        {
            Ejecutar("DELETE FROM RH.TarifasPagosProvisionales WHERE IdCompania = @IdCompania");
            Ejecutar("DELETE FROM RH.SubsidiosEmpleo WHERE IdCompania = @IdCompania");
        }

        private void Ejecutar(string sentencia, params decimal[] valores)
        {
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                var sql = new SentenceSQL(sentencia, conexion);
                sql.Parameters.Add("@IdCompania", DbType.Int32).Value = idCompania;
                for (int i = 0; i < valores.Length; i++)
                    sql.Parameters.Add("@V" + i, DbType.Decimal).Value = valores[i];
                sql.Execute();
            }
            finally
            {
                // The connection closes even when Execute throws.
                DataServices.CloseConnection(conexion);
            }
        }

        private void Tarifa(decimal inferior, decimal superior, decimal cuotaFija, decimal porcentaje)
        {
            Ejecutar("INSERT INTO RH.TarifasPagosProvisionales (IdCompania, LimiteInferior, LimiteSuperior, CuotaFija, Porcentaje) " +
                "VALUES (@IdCompania, @V0, @V1, @V2, @V3)", inferior, superior, cuotaFija, porcentaje);
        }

        private void Subsidio(decimal inferior, decimal superior, decimal subsidio)
        {
            Ejecutar("INSERT INTO RH.SubsidiosEmpleo (IdCompania, LimiteInferior, LimiteSuperior, Subsidio) " +
                "VALUES (@IdCompania, @V0, @V1, @V2)", inferior, superior, subsidio);
        }

        [Fact]
        public void TarifaYSubsidioSonLosDelRangoQueContieneElImporteConSusLimites()
        {
            // Brackets are inserted out of order and are contiguous in 0.01 steps, so the lookup
            // cannot rely on insertion order.
            Tarifa(746.05m, 6332.05m, 14.32m, 6.40m);
            Tarifa(0.01m, 746.04m, 0m, 1.92m);
            Tarifa(6332.06m, 11128.01m, 371.83m, 10.88m);
            Subsidio(0.01m, 1768.96m, 407.02m);
            Subsidio(1768.97m, 2653.38m, 406.83m);
            var facade = new CedulaFiniquitoFacade();

            // 746.04 is the upper limit of the 0.01 bracket and 746.05 the lower limit of the next
            // one, so both limits count as inside a bracket.
            Assert.Equal(1.92m, facade.GetTarifaPagoProvicional(sessionID, idCompania, 746.04m).Porcentaje);
            Assert.Equal(6.40m, facade.GetTarifaPagoProvicional(sessionID, idCompania, 746.05m).Porcentaje);
            TarifaPagoProvicional tarifa = facade.GetTarifaPagoProvicional(sessionID, idCompania, 11128.01m);
            Assert.Equal(371.83m, tarifa.CuotaFija);
            Assert.Equal(10.88m, tarifa.Porcentaje);
            // An amount above every upper limit gives null rather than the highest bracket.
            Assert.Null(facade.GetTarifaPagoProvicional(sessionID, idCompania, 20000m));

            Assert.Equal(407.02m, facade.GetSubsidioEmpleo(sessionID, idCompania, 1768.96m).Subsidio);
            // 1768.97 opens the second subsidy bracket, giving 406.83 instead of 407.02.
            Assert.Equal(406.83m, facade.GetSubsidioEmpleo(sessionID, idCompania, 1768.97m).Subsidio);
            Assert.Null(facade.GetSubsidioEmpleo(sessionID, idCompania, 3000m));
        }
    }
}

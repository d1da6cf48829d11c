/*
 * Tests VehiculoService.LlantasUpdate inside a database transaction that each test instance opens
 * for itself. The constructor logs into the host to get a session id, then opens a connection and
 * a transaction and builds the service on them. The helper methods insert tires and run queries on
 * that same transaction, so the assertions can see the service's uncommitted writes. Dispose rolls
 * everything back. The single test moves one tire to a new position and checks its row and its
 * history, and it also checks that a second tire, neither added nor deleted, is left alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using Miratix.Business.Mantenimiento;
using Miratix.Data;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Posiciones de las llantas de un vehículo al guardarlo (VehiculoService.LlantasUpdate, la parte de
    /// VehiculoService.Update que corre en la transacción del guardado). La transacción se deshace al final.
    /// </summary>
    [Collection("Host")]
    public class LlantasVehiculoTests : IDisposable
    {
        /// <summary>
        /// The service and both helpers share this connection and transaction, so the helpers'
        /// inserts and queries see what the service writes before anything is committed.
        /// </summary>
        private readonly IDbConnection conexion;
        private readonly IDbTransaction transaccion;
        private readonly VehiculoService service;

        public LlantasVehiculoTests(MiratixHost host)
        {
            Guid sessionID;
            // The session id is read from the response header on the client that Entrar returns;
            // the client is disposed right away and only the Guid is kept.
            using (HttpClient client = host.Entrar())
                sessionID = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
            conexion = DataServices.OpenConnection();
            transaccion = DataServices.BeginTransaction(conexion);
            service = new VehiculoService(sessionID, conexion, transaccion);
        }

        public void Dispose()
        {
            // Rolling back before closing discards the test's inserts and whatever the service
            // wrote on this transaction.
            transaccion.Rollback();
            DataServices.CloseConnection(conexion);
        }

        /// <summary>
        /// Inserts a tire in branch 1 on the given vehicle and position and returns the IdLlanta
        /// produced by RETURNING; the code is LL plus eight hex digits of a new Guid, so repeated
        /// runs don't repeat codes.
        /// </summary>
        private int Llanta(int idVehiculo, int idLlantaPosicion)
        {
            var sentencia = new SentenceSQL("INSERT INTO Maintenance.Llantas (Codigo, IdSucursal, IdVehiculo, IdLlantaPosicion) " +
                "VALUES (@Codigo, 1, @IdVehiculo, @IdLlantaPosicion) RETURNING IdLlanta", conexion, transaccion);
            sentencia.Parameters.Add("@Codigo", DbType.String).Value = "LL" + Guid.NewGuid().ToString("N").Substring(0, 8);
            sentencia.Parameters.Add("@IdVehiculo", DbType.Int32).Value = idVehiculo;
            sentencia.Parameters.Add("@IdLlantaPosicion", DbType.Int32).Value = idLlantaPosicion;
            return Convert.ToInt32(sentencia.GetScalar());
        }

        private DataTable Consultar(string sentencia, int idLlanta)
        {
            var consulta = new SentenceSQL(sentencia, conexion, transaccion);
            consulta.Parameters.Add("@IdLlanta", DbType.Int32).Value = idLlanta;
            return consulta.GetTable();
        }

        [Fact]
        public void LlantaCambiadaDePosicionSeQuitaAntesDeMontarseYLasSinCambioNoSeTocan()
        {
            // A random vehicle id of 1000000 or more makes it unlikely that these rows mix with
            // other tires or history; no vehicle row is created.
            int idVehiculo = new Random().Next(1000000, int.MaxValue);
            int movida = Llanta(idVehiculo, 1);
            int quieta = Llanta(idVehiculo, 2);

            // La pantalla manda la llanta movida como alta en la posición nueva y baja en la anterior, en cualquier orden.
            var alta = new VehiculoLlantaItem { IdLlanta = movida, IdLlantaPosicion = 3 };
            alta.SetAdded();
            var baja = new VehiculoLlantaItem { IdLlanta = movida, IdLlantaPosicion = 1 };
            baja.Delete();
            // This item gets no SetAdded or Delete call, so it must be ignored even though its
            // position 9 differs from the stored position 2.
            var sinCambio = new VehiculoLlantaItem { IdLlanta = quieta, IdLlantaPosicion = 9 };

            // The baja is listed after the alta, so the history order checked below has to come
            // from the service and not from the list order.
            service.LlantasUpdate(idVehiculo, new List<VehiculoLlantaItem> { alta, baja, sinCambio });

            DataTable llanta = Consultar("SELECT IdVehiculo, IdLlantaPosicion FROM Maintenance.Llantas WHERE IdLlanta = @IdLlanta", movida);
            Assert.Equal(idVehiculo, (int)llanta.Rows[0]["IdVehiculo"]);
            Assert.Equal(3, (int)llanta.Rows[0]["IdLlantaPosicion"]);

            // El histórico registra primero la baja (vehículo 0, posición anterior) y luego el montaje.
            DataTable historico = Consultar("SELECT IdVehiculo, IdLlantaPosicion FROM Maintenance.LlantasHist WHERE IdLlanta = @IdLlanta ORDER BY IdLlantaHist", movida);
            Assert.Equal(2, historico.Rows.Count);
            // ItemArray holds boxed values, so both columns must come back as Int32 for these
            // element-by-element comparisons to pass.
            Assert.Equal(new object[] { 0, 1 }, historico.Rows[0].ItemArray);
            Assert.Equal(new object[] { idVehiculo, 3 }, historico.Rows[1].ItemArray);

            DataTable otra = Consultar("SELECT IdLlantaPosicion FROM Maintenance.Llantas WHERE IdLlanta = @IdLlanta", quieta);
            Assert.Equal(2, (int)otra.Rows[0]["IdLlantaPosicion"]);
            // The unchanged tire must not get any history row.
            Assert.Empty(Consultar("SELECT IdLlanta FROM Maintenance.LlantasHist WHERE IdLlanta = @IdLlanta", quieta).Rows);
        }
    }
}

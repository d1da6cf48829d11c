using System;
using System.Data;
using System.Linq;
using Miratix.Business.Inventario;
using Miratix.Data;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Orden en que se asignan los lotes a una salida (ArticuloStockService.ExistenciasPorLote, sobre el sustituto de la base):
    /// el método de valuación del artículo decide: 'F' (FIFO) el lote más antiguo primero, 'L' (LIFO) el más nuevo, otro el de
    /// menor disponible. Los lotes sin disponible no se ofrecen.
    /// </summary>
    [Collection("Host")]
    public class LotesTests
    {
        public LotesTests(MiratixHost host)
        {
        }

        private static object Escalar(IDbConnection connection, string sql, string codigo)
        {
            var sentence = new SentenceSQL(sql, connection);
            sentence.Parameters.Add("@Codigo", DbType.String).Value = codigo;
            return sentence.GetTable().Rows[0][0];
        }

        private static void Ejecutar(IDbConnection connection, string sql, int idArticulo, string metodo = "")
        {
            var sentence = new SentenceSQL(sql, connection);
            sentence.Parameters.Add("@IdArticuloStock", DbType.Int32).Value = idArticulo;
            sentence.Parameters.Add("@Metodo", DbType.String).Value = metodo;
            sentence.Execute();
        }

        [Fact]
        public void ExistenciasPorLote_OrdenSegunMetodoDeValuacion()
        {
            string codigo = "L" + Guid.NewGuid().ToString("N").Substring(0, 8);
            IDbConnection connection = DataServices.OpenConnection();
            try
            {
                int idArticulo = (int)Escalar(connection,
                    "insert into Inventory.ArticulosStock (Codigo, Nombre, ManejaLotes, MetodoValuacion) values (@Codigo, 'Lote prueba', true, 'F') returning IdArticuloStock", codigo);
                // Tres lotes con disponible en el almacén 1 (en este orden de entrada) y uno agotado.
                Ejecutar(connection, "insert into Inventory.Lotes (IdArticuloStock, IdAlmacen, Disponible) values (@IdArticuloStock, 1, 8), (@IdArticuloStock, 1, 4), (@IdArticuloStock, 1, 0), (@IdArticuloStock, 1, 6)", idArticulo);
                var service = new ArticuloStockService(Guid.Empty, connection);

                decimal[] fifo = service.ExistenciasPorLote(idArticulo, 1).Select(l => l.Disponible).ToArray();

                Ejecutar(connection, "update Inventory.ArticulosStock set MetodoValuacion = @Metodo where IdArticuloStock = @IdArticuloStock", idArticulo, "L");
                decimal[] lifo = service.ExistenciasPorLote(idArticulo, 1).Select(l => l.Disponible).ToArray();

                Ejecutar(connection, "update Inventory.ArticulosStock set MetodoValuacion = @Metodo where IdArticuloStock = @IdArticuloStock", idArticulo, "N");
                decimal[] otro = service.ExistenciasPorLote(idArticulo, 1).Select(l => l.Disponible).ToArray();

                Assert.Equal(new[] { 8m, 4m, 6m }, fifo);
                Assert.Equal(new[] { 6m, 4m, 8m }, lifo);
                Assert.Equal(new[] { 4m, 6m, 8m }, otro);

                Ejecutar(connection, "delete from Inventory.Lotes where IdArticuloStock = @IdArticuloStock", idArticulo);
                Ejecutar(connection, "delete from Inventory.ArticulosStock where IdArticuloStock = @IdArticuloStock", idArticulo);
            }
            finally
            {
                DataServices.CloseConnection(connection);
            }
        }
    }
}

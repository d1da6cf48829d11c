using System;
using Miratix.Business.Compras;
using Miratix.Business.Contabilidad;
using Miratix.Business.Tesoreria;
using Xunit;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Reglas de Compras, Tesorería e Inventario que no necesitan base de datos.
    /// </summary>
    public class ReglasTests
    {
        private static ImpuestoDetailInfo Impuesto(string tipoAplicacion, decimal baseImpuesto, decimal tasa)
        {
            return new ImpuestoDetailInfo { TipoAplicacion = tipoAplicacion, Base = baseImpuesto, TasaOCuota = tasa, Impuesto = new ImpuestoInfo() };
        }

        [Fact]
        public void CostoArticulo_DescuentosEnCascada()
        {
            // El costo de compra de un artículo aplica los descuentos del proveedor uno tras otro, cada uno sobre lo que
            // quedó de los anteriores (no todos sobre el costo).
            var service = new ArticuloService(Guid.Empty);
            var descuentos = new DescuentosInfo { PorcentajeDescuento1 = 0.10m, PorcentajeDescuento2 = 0.05m, PorcentajeDescuento3 = 0.5m };

            service.LoadDescuentosProveedor(1, 1, 100m, descuentos);

            Assert.Equal(10m, descuentos.Descuento1);
            Assert.Equal(4.5m, descuentos.Descuento2);
            Assert.Equal(42.75m, descuentos.Descuento3);
            Assert.Equal(0m, descuentos.Descuento4);
            Assert.Equal(57.25m, descuentos.Total);
        }

        [Fact]
        public void CuentaPorPagar_TotalesPorCantidadSinRenglonesBorrados()
        {
            // El total que se carga al estado de cuenta del proveedor: impuestos agrupados y escalados por cantidad,
            // descuentos por cantidad, y los renglones borrados no cuentan aunque sigan en Details.
            var cxp = new CuentaPorPagarInfo();

            var a = new CuentaPorPagarDetail { Cantidad = 2, CostoUnitario = 100 };
            a.Impuestos.Add(Impuesto("T", 100, 0.16m));
            a.Impuestos.Add(Impuesto("R", 100, 0.10m));
            a.Descuentos.Descuento1 = 5;
            var b = new CuentaPorPagarDetail { Cantidad = 3, CostoUnitario = 50 };
            b.Impuestos.Add(Impuesto("T", 50, 0.16m));
            var borrado = new CuentaPorPagarDetail { Cantidad = 10, CostoUnitario = 1000 };
            borrado.Impuestos.Add(Impuesto("T", 1000, 0.16m));
            borrado.Delete();
            cxp.Details.Add(a);
            cxp.Details.Add(b);
            cxp.Details.Add(borrado);

            Assert.Equal(350m, cxp.SubTotal);
            Assert.Equal(10m, cxp.Descuentos);
            Assert.Equal(2, cxp.Impuestos.Count);
            Assert.Equal(56m, cxp.ImpuestosTrasladados);
            Assert.Equal(20m, cxp.ImpuestosRetenidos);
            Assert.Equal(376m, cxp.Total);
        }
    }
}

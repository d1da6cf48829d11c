using System;
using Miratix.Business.Mantenimiento;
using Miratix.Data;
using Miratix.Kernel.Business;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.RH.Tests
{
    /// <summary>
    /// Reglas de Mantenimiento que se validan antes de llegar a la base.
    /// </summary>
    public class ReglasMantenimientoTests
    {
        [Fact]
        public void PiezaSinTipoDeServicioEnElEquipoSeRechazaAntesDeGuardar()
        {
            // El servicio sólo arma sus comandos si hay un origen de datos; la validación corre antes de abrir conexión.
            // Mismo origen que registra el host de las pruebas (MiratixHost), por si éste arranca después en el proceso.
            string puerto = Environment.GetEnvironmentVariable("MIRATIX_SQL_PORT") ?? "1433";
            DataServices.AddDataSource("Miratix",
                "Data Source=127.0.0.1," + puerto + ";Initial Catalog=miratix;User ID=sa;Password=Miratix.2024;Encrypt=false", "Sql");

            var service = new PiezaService(Guid.Empty);
            PiezaInfo pieza = service.Create();
            pieza.IdEquipo = 1;
            pieza.IdRefaccion = 1;
            pieza.Refaccion.IdServicioTipo = ServicioTipo.Automotriz;

            var ex = Assert.Throws<BusinessException>(() => service.Update(pieza));
            Assert.Equal("El tipo de servicio es requerido en el equipo.", ex.Message);
        }
    }
}

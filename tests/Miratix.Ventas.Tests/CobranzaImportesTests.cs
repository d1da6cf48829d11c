using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Miratix.Business.Contabilidad;
using Miratix.Business.Credito;
using Newtonsoft.Json;
using Xunit;

namespace Miratix.Ventas.Tests
{
    /// <summary>
    /// Importes de la cobranza de Crédito: el ajuste por perfiles de autocobro que se suma al saldo de la cuenta
    /// por cobrar (CuentaPorCobrarService.CalculaImportePerfil) y los totales de la cobranza (CobranzaInfo).
    /// </summary>
    public class CobranzaImportesTests
    {
        private static DeudorPerfilAutocobro Perfil(string codigo, bool porcentaje, string afectador, decimal cantidad)
        {
            DeudorPerfilAutocobro perfil = new DeudorPerfilAutocobro();
            perfil.Perfil.CodigoReferencia = codigo;
            perfil.Perfil.Porcentaje = porcentaje;
            perfil.Perfil.Afectador = afectador;
            perfil.Perfil.Cantidad = cantidad;
            return perfil;
        }

        /// <summary>
        /// El cálculo por perfiles (sin la carga del deudor, que viene de la base) es el método privado que
        /// CalculaImportePerfil(CuentaPorCobrarInfo) aplica a los perfiles del deudor o de su grupo. No usa el estado
        /// del servicio, así que se invoca sobre una instancia sin construir (el constructor pide un origen de datos).
        /// </summary>
        private static decimal CalcularPerfiles(List<DeudorPerfilAutocobro> perfiles, CuentaPorCobrarInfo cxc)
        {
            MethodInfo calculo = typeof(CuentaPorCobrarService).GetMethod("CalculaImportePerfil", BindingFlags.Instance | BindingFlags.NonPublic,
                null, new[] { typeof(List<DeudorPerfilAutocobro>), typeof(CuentaPorCobrarInfo) }, null);
            return (decimal)calculo.Invoke(RuntimeHelpers.GetUninitializedObject(typeof(CuentaPorCobrarService)), new object[] { perfiles, cxc });
        }

        [Fact]
        public void PerfilesDeAutocobro_PorcentajeSobrePrecioNetoDelConceptoYCuotaFijaPorUnidad()
        {
            CuentaPorCobrarInfo cxc = new CuentaPorCobrarInfo();
            CuentaPorCobrarDetail refresco = new CuentaPorCobrarDetail { CodigoConcepto = "A", PrecioUnitario = 100m, Cantidad = 2m };
            refresco.Descuentos.Descuento1 = 10m;
            refresco.Impuestos.Add(new ImpuestoDetailInfo { Base = 90m, TasaOCuota = 0.16m });
            cxc.Details.Add(refresco);
            cxc.Details.Add(new CuentaPorCobrarDetail { CodigoConcepto = "B", PrecioUnitario = 50m, Cantidad = 3m });

            List<DeudorPerfilAutocobro> perfiles = new List<DeudorPerfilAutocobro>
            {
                // Resta el 5% de (precio - descuento + impuestos) * cantidad, sólo de los conceptos "A": (100 - 10 + 14.4) * 2 * 5 / 100
                Perfil("A", true, "R", 5m),
                // Suma 1.5 por unidad de todos los conceptos (código vacío): (2 + 3) * 1.5
                Perfil("", false, "S", 1.5m)
            };

            Assert.Equal(-10.44m + 7.5m, CalcularPerfiles(perfiles, cxc));
        }

        [Fact]
        public void Cobranza_TotalSinPartidasBorradasEImpuestosAgrupadosPorImpuestoYAplicacion()
        {
            // Como llega del cliente: partidas con importe, estado e impuestos.
            string json = @"{ ""Details"": [
                { ""Importe"": 116.0, ""State"": ""ADDED"", ""Impuestos"": [
                    { ""Base"": 100.0, ""TasaOCuota"": 0.16, ""TipoAplicacion"": ""T"", ""Impuesto"": { ""Identity"": 2 } },
                    { ""Base"": 100.0, ""TasaOCuota"": 0.04, ""TipoAplicacion"": ""R"", ""Impuesto"": { ""Identity"": 5 } } ] },
                { ""Importe"": 58.0, ""State"": ""UNCHANGED"", ""Impuestos"": [
                    { ""Base"": 50.0, ""TasaOCuota"": 0.16, ""TipoAplicacion"": ""T"", ""Impuesto"": { ""Identity"": 2 } } ] },
                { ""Importe"": 1000.0, ""State"": ""DELETED"" } ] }";
            CobranzaInfo cobranza = JsonConvert.DeserializeObject<CobranzaInfo>(json);

            Assert.Equal(174m, cobranza.Total);
            Assert.Equal(2, cobranza.Impuestos.Count);
            Assert.Equal(24m, cobranza.ImpuestosTrasladados);
            Assert.Equal(4m, cobranza.ImpuestosRetenidos);
        }
    }
}

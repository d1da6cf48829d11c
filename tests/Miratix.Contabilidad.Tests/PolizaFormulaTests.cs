/*
 * Checks that a posting formula, given as C# script text, is evaluated against the object set as
 * the Contabilizador's Element, and that a formula that does not compile surfaces as a
 * BusinessException.
 */
using System;
using System.Collections.Generic;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Xunit;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Fórmulas de los mapas de distribución de pólizas, evaluadas con scripting de C# sobre el elemento contabilizado.
    /// </summary>
    public class PolizaFormulaTests
    {
        public class Renglon
        {
            public decimal Importe { get; set; }
            public bool Cargo { get; set; }
        }

        /// <summary>
        /// The property names of Documento and Renglon are the strings the formulas pass to
        /// GetDecimal, GetBoolean and Suma.
        /// </summary>
        public class Documento
        {
            public decimal Total { get; set; }
            public List<Renglon> Renglones { get; set; }
        }

        private static Contabilizador Con(object elemento)
        {
            return new Contabilizador(Guid.Empty) { Element = elemento };
        }

        [Fact]
        public void Formula_SumaLosRenglonesQueCumplenLaCondicion()
        {
            var doc = new Documento
            {
                Total = 100,
                Renglones = new List<Renglon> { new Renglon { Importe = 40, Cargo = true }, new Renglon { Importe = 25, Cargo = false }, new Renglon { Importe = 10, Cargo = true } }
            };

            // Total 100 × 0.16m gives 16. Suma adds Importe over the Renglones whose Cargo is
            // true, 40 + 10 = 50, and skips the 25, so the result is 16 + 50 = 66. The inner
            // expressions are strings inside the script, which is why the escaping is doubled.
            decimal valor = Con(doc).ContabilizarAsync<decimal>(
                "GetDecimal(\"Total\") * 0.16m + Suma(\"Renglones\", \"GetDecimal(\\\"Importe\\\")\", \"GetBoolean(\\\"Cargo\\\")\")").Result;

            Assert.Equal(66M, valor);
        }

        [Fact]
        public void Formula_InvalidaEsErrorDeNegocio()
        {
            // Reading Result on the faulted task wraps the error in AggregateException, so the
            // business error is checked as its inner exception.
            var ex = Assert.Throws<AggregateException>(() => Con(new Documento()).ContabilizarAsync<decimal>("GetDecimal(\"Total\") *").Result);

            Assert.IsType<BusinessException>(ex.InnerException);
        }
    }
}

using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Tests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Miratix.Web.Tests
{
    /// <summary>
    /// Documentos y flujo de trabajo del kernel (esquema Documents) con el documento de ejemplo de 013:
    /// MovimientoFacade usado como lo usaría un llamador, con la sesión de un usuario que entró por la API.
    /// </summary>
    [Collection("Host")]
    public class KernelDocumentosTests
    {
        private readonly Guid sesion;

        public KernelDocumentosTests(MiratixHost host)
        {
            HttpClient client = host.Entrar();
            sesion = Guid.Parse(client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
        }

        private MovimientoInfo Nuevo(MovimientoFacade facade, string concepto)
        {
            MovimientoInfo mov = facade.Create(sesion);
            mov.IdSucursal = 1;
            mov.Almacen = "ALM1";
            mov.Concepto = concepto;
            foreach (string articulo in new[] { "A-1", "A-2" })
            {
                var renglon = new MovimientoDetail { Articulo = articulo, Unidad = "PZA", Cantidad = 3 };
                renglon.SetAdded();
                mov.Details.Add(renglon);
            }
            return facade.Update(sesion, mov);
        }

        [Fact]
        public void MovimientoSeCreaGuardaLeeYBusca()
        {
            var facade = new MovimientoFacade();
            MovimientoInfo guardado = Nuevo(facade, "Entrada de prueba " + Guid.NewGuid().ToString("N"));

            int tipo = facade.GetDocumentType(sesion).Identity;
            Assert.Equal(18, guardado.Identity.Length);
            Assert.Equal(tipo, guardado.GetDocumentType());
            Assert.Equal(1, guardado.GetDocumentBranch());
            Assert.Equal(guardado.FechaSys, guardado.GetDocumentDate());

            MovimientoInfo leido = facade.GetDetail(sesion, guardado.Identity);
            Assert.Equal("ALM1", leido.Almacen);
            Assert.Equal(1, leido.Status);
            Assert.Equal(new[] { "A-1", "A-2" }, leido.Details.Select(d => d.Articulo).ToArray());

            var condiciones = new SearchConditionCollection();
            DataTable filas = facade.Search(sesion, 1, condiciones, new SortOrderCollection());
            DataRow fila = filas.Rows.Cast<DataRow>().Single(r => r["ID"].ToString() == guardado.Identity);
            Assert.Equal(leido.Concepto, fila["Concepto"]);
            Assert.Equal("Borrador", fila["Estatus"]);
        }

        /// <summary>
        /// Avanza por los pasos del tipo INV_ENT (pila de llamadas e historial) y regresa; sin pasos atrás se cancela.
        /// </summary>
        [Fact]
        public void FlujoAvanzaRegresaYCancela()
        {
            var facade = new MovimientoFacade();
            string id = Nuevo(facade, "Flujo").Identity;
            DocumentTypeInfo tipo = facade.GetDocumentType(sesion);
            Assert.Equal(new[] { "CAPTURA", "AUTORIZA", "APLICA" }, tipo.WorkflowSteps.Select(s => s.Tag).ToArray());
            Assert.Equal("CAPTURA", tipo.StartStep.Tag);

            facade.NextStep(sesion, id, 1, new JObject());
            facade.NextStep(sesion, id, 2, new JObject());
            MovimientoInfo mov = facade.GetDetail(sesion, id);
            Assert.Equal(2, mov.Status);
            Assert.Equal("AUTORIZA", mov.CurrentStep.Tag);
            Assert.Throws<BusinessException>(() => facade.NextStep(sesion, id, 2, new JObject()));

            facade.PreviousStep(sesion, id);
            Assert.Equal("CAPTURA", facade.GetDetail(sesion, id).CurrentStep.Tag);
            var historial = new DocumentTypeFacade().LoadWorkflowHistory(sesion, id);
            Assert.Equal(new[] { 1, 2, 2 }, historial.Select(h => h.IdWorkflowStep).ToArray());

            facade.PreviousStep(sesion, id);
            mov = facade.GetDetail(sesion, id);
            Assert.Equal(0, mov.Status);
            Assert.Equal(0, mov.CurrentStep.IdWorkflowStep);
        }
    }
}

using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Business;
using Miratix.Web.Tests;

namespace Miratix.Contabilidad.Tests
{
    /// <summary>
    /// Contabilización por documento: una vista contable sobre las fichas, un perfil de póliza para su paso APLICAR y su
    /// regla (cargo a la cuenta de la ficha, abono a una cuenta fija), guardados por las fachadas de la parte; al aplicar la
    /// ficha, Accounting.ContabilizarByDocumento genera y afecta la póliza.
    /// </summary>
    [Collection("Host")]
    public class ContaPerfilTests
    {
        private const string Fichas = "api/contabilidad/fichas";
        private readonly ContaApi api;
        private readonly Guid sesion;

        public ContaPerfilTests(MiratixHost host)
        {
            api = new ContaApi(host.Entrar());
            sesion = Guid.Parse(api.Client.DefaultRequestHeaders.GetValues("Miratix-sessionID").First());
        }

        [Fact]
        public void Ficha_Aplicada_GeneraYAfectaSuPoliza()
        {
            AbrirPeriodoDeHoy();
            var (idFicha, perfil, ventas) = FichaAplicada(321.5m, "Depósito", "Fichas aplicadas ");

            JToken poliza = api.Post("api/contabilidad/polizas-tit/search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"]
                .Single(r => (string)r["concepto"] == perfil + " [" + idFicha + "]");
            Assert.True((bool)poliza["afectada"]);
            Assert.Equal(321.5m, (decimal)poliza["cargos"]);
            Assert.Equal(321.5m, api.Saldo(ventas));
        }

        [Fact]
        public void Ficha_Cancelada_GeneraPolizaDeCancelacionSinTocarLaOriginal()
        {
            AbrirPeriodoDeHoy();
            DivisaDeLaEmpresa();
            var (idFicha, perfil, _) = FichaAplicada(80m, "Depósito cancelado", "Fichas canceladas ");
            var polizas = new PolizaFacade();

            string idCancelacion = polizas.ContabilizarByDocumentoCancel(sesion, idFicha, new WorkflowStep { IdWorkflowStep = 2 });

            // La póliza de cancelación lleva sus propios renglones con los importes invertidos; la original conserva los suyos.
            PolizaInfo cancelacion = polizas.GetDetail(sesion, idCancelacion);
            Assert.Equal(new[] { -80m, -80m }, cancelacion.Details.Select(d => d.Importe));
            JToken original = api.Post("api/contabilidad/polizas-tit/search?idSucursal=1", new JObject { ["conditions"] = new JArray() })["rows"]
                .Single(r => (string)r["concepto"] == perfil + " [" + idFicha + "]");
            Assert.Equal(new[] { 80m, 80m }, polizas.GetDetail(sesion, (string)original["id"]).Details.Select(d => d.Importe));
        }

        [Fact]
        public void Regla_MovimientosLeidos_SeModificanYBorranSinDuplicarse()
        {
            int caja = api.Cuenta("Caja", 0, 1, true), bancos = api.Cuenta("Bancos", 0, 1, true), ventas = api.Cuenta("Ventas", 0, 4, true);
            var reglas = new RacFacade();
            var regla = new RacInfo { Code = ContaApi.Codigo("R"), Nombre = "Regla editada", IdCompany = 1 };
            regla.Movimientos.Add(Movimiento(caja, 0, 0, "C", 1));
            regla.Movimientos.Add(Movimiento(ventas, 0, 0, "A", 2));
            int id = reglas.Update(sesion, regla).Identity;

            // Los movimientos leídos traen su ID: el modificado se actualiza en su renglón y el borrado se quita.
            RacInfo leida = reglas.GetDetail(sesion, id, false);
            MovimientoItem cargo = leida.Movimientos.Single(m => m.Afectador == "C");
            cargo.IdCuenta = bancos;
            cargo.SetModified();
            leida.Movimientos.Single(m => m.Afectador == "A").Delete();
            reglas.Update(sesion, leida);

            MovimientoItem queda = reglas.GetDetail(sesion, id, false).Movimientos.Single();
            Assert.Equal(cargo.ID, queda.ID);
            Assert.Equal(bancos, queda.IdCuenta);
        }

        private void Configurar(int idTipoFicha, int cuentaAbono, string nombrePerfil)
        {
            var vistas = new VistaContableFacade();
            var vista = new VistaContableInfo { Code = ContaApi.Codigo("V"), Nombre = "Fichas", Schema = "Accounting", Objeto = "Fichas", IdObjeto = "IdFicha",
                Referencia = "Observaciones", IdPolizaOrigen = 2, IdDocumentoTipo = idTipoFicha, IdCompany = 1 };
            var entidad = new EntidadItem(sesion) { Descripcion = "Cuenta de la ficha", Catalogo = "Accounting.Cuentas", Llave = "IdCuenta", NombreCampo = "IdCuentaAfectacion" };
            var importe = new ImporteItem(sesion) { Nombre = "Importe" };
            entidad.SetAdded(); importe.SetAdded();
            vista.Entidades.Add(entidad); vista.Importes.Add(importe);
            vista = vistas.GetDetail(sesion, vistas.Update(sesion, vista).Identity, false);

            var perfil = new PolizaPerfilInfo { Code = ContaApi.Codigo("P"), Nombre = nombrePerfil, IdPolizaTipo = 3, IdVistaContable = vista.Identity,
                IdWorkflowStep = 2, Rango = "D", IdCompany = 1 };
            perfil = new PolizaPerfilFacade().Update(sesion, perfil);

            var regla = new RacInfo { Code = ContaApi.Codigo("R"), Nombre = "Fichas", IdPolizaPerfil = perfil.Identity, IdCompany = 1 };
            regla.Movimientos.Add(Movimiento(0, vista.Entidades[0].ID, vista.Importes[0].ID, "C", 1));
            regla.Movimientos.Add(Movimiento(cuentaAbono, 0, vista.Importes[0].ID, "A", 2));
            new RacFacade().Update(sesion, regla);
        }

        private MovimientoItem Movimiento(int idCuenta, int idEntidad, int idImporte, string afectador, int orden)
        {
            var m = new MovimientoItem(sesion) { IdCuenta = idCuenta, IdEntidad = idEntidad, IdImporte = idImporte, Afectador = afectador, Orden = orden, TipoRenglon = "D" };
            m.SetAdded();
            return m;
        }

        /// <summary>
        /// Ficha de depósito a Bancos por el importe dado, con su perfil de póliza contra Ventas, aplicada (pasos 1 y 2).
        /// Devuelve la ficha, el nombre del perfil y la cuenta de Ventas.
        /// </summary>
        private (string idFicha, string perfil, int ventas) FichaAplicada(decimal importe, string observaciones, string nombrePerfil)
        {
            int bancos = api.Cuenta("Bancos", 0, 1, true), ventas = api.Cuenta("Ventas", 0, 4, true);
            var ficha = (JObject)api.Get(Fichas + "/create");
            ficha["idSucursal"] = 1; ficha["tipoAfectacion"] = "C"; ficha["idCuentaAfectacion"] = bancos; ficha["importe"] = importe;
            ficha["observaciones"] = observaciones;
            string idFicha = (string)api.Post(Fichas + "/update", ficha)["identity"];
            string perfil = nombrePerfil + ContaApi.Codigo("");
            Configurar(int.Parse(idFicha.Substring(0, 3)), ventas, perfil);

            api.Paso(Fichas, idFicha, 1);
            api.Paso(Fichas, idFicha, 2);
            return (idFicha, perfil, ventas);
        }

        /// <summary>
        /// La empresa 1 con la divisa MXN de la semilla (la póliza de un documento la toma de ella y la de cancelación, de la
        /// original); sin emisor, le da el de pruebas que pide guardarla.
        /// </summary>
        private void DivisaDeLaEmpresa()
        {
            var empresa = (JObject)api.Get("api/contabilidad/empresas/get-detail-id?itemID=1");
            empresa["idDivisa"] = 100;
            var contribuyente = (JObject)empresa["contribuyente"];
            if (string.IsNullOrEmpty((string)contribuyente["rfc"]))
            {
                contribuyente["rfc"] = CfdiEntorno.RfcEmisor; contribuyente["razonSocial"] = "Empresa de Prueba SA de CV";
                contribuyente["code"] = "EMP-" + CfdiEntorno.RfcEmisor; contribuyente["idCompany"] = 1; contribuyente["idBranch"] = 1;
            }
            api.Post("api/contabilidad/empresas/update", empresa);
        }

        /// <summary>El ejercicio de la empresa que cubre hoy (lo crea y abre si no hay) y su periodo del mes, abiertos.</summary>
        private void AbrirPeriodoDeHoy()
        {
            DateTime hoy = DateTime.UtcNow;
            JToken ejercicio = api.Get("api/contabilidad/empresas/load-list-ejercicios?IdEmpresa=1&SoloAbiertos=false")
                .FirstOrDefault(e => ((DateTime)e["fechaIni"]).Year == hoy.Year);
            string id;
            if (ejercicio == null)
            {
                var nuevo = (JObject)api.Get("api/contabilidad/ejercicios/create");
                nuevo["idSucursal"] = 1; nuevo["nombre"] = "Ejercicio " + hoy.Year;
                nuevo["fechaIni"] = hoy.Year + "-01-01T00:00:00Z"; nuevo["fechaFin"] = hoy.Year + "-12-31T00:00:00Z";
                id = (string)api.Post("api/contabilidad/ejercicios/update", nuevo)["identity"];
                api.Paso("api/contabilidad/ejercicios", id, 1);
            }
            else
            {
                id = (string)ejercicio["id"];
                api.Post("api/contabilidad/empresas/abrir-ejercicio?IdEjercicio=" + id);
            }
            JToken periodo = api.Get("api/contabilidad/empresas/cargar-periodos?IdEjercicio=" + id + "&SoloAbiertos=false")
                .First(p => (int)p["idMes"] == hoy.Month);
            if ((string)periodo["estatus"] != "A")
                api.Post("api/contabilidad/empresas/abrir-periodo?IdPeriodo=" + (string)periodo["id"]);
        }
    }
}

/*
 * Builds the shared purchasing test data once and gives tests small HTTP helpers for reaching the
 * API. De creates the single instance lazily under a lock. Its constructor logs in, then creates
 * each catalog in dependency order, because each record needs the identities returned by the ones
 * before it. Nuevo, Guardar and Documento all follow the same pattern: fetch the "create" template
 * for a route, fill it, then post it to that route's "update". Enviar and Error assert whether the
 * request succeeded. ProveedorPorBase bypasses the API and calls the stored procedure on a
 * database connection.
 */
using System;
using System.Data;
using System.Net.Http;
using System.Text;
using Miratix.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Miratix.Web.Tests;

namespace Miratix.Compras.Tests
{
    /// <summary>
    /// Catálogos de compras (003) que comparten las pruebas de la parte, dados de alta una vez por ensamblado a través de la
    /// API como lo haría un usuario: zona, central, centro de costo, departamento, centro de recepción (con su almacén y su
    /// corte abierto), servicio, artículo, categoría presupuestal con los dos, y el proveedor con sus costos en la zona.
    /// El proveedor se da de alta con Purchasing.ProveedoresUPD: api/compras/proveedores/update guarda antes su beneficiario
    /// de Tesorería (Treasury.Beneficiarios, de la parte 012).
    /// </summary>
    internal sealed class ComprasBase
    {
        /// <summary>
        /// The one instance shared by every caller of De. The lock on candado stops two threads
        /// that arrive at the same time from each building a set of catalogs.
        /// </summary>
        private static ComprasBase unica;
        private static readonly object candado = new object();

        public readonly HttpClient Client;
        public readonly int IdUsuario, Pieza, Almacen, Segmento, Divisa, Zona, Central, CentroCosto, Departamento, CentroRecepcion,
            Servicio, Articulo, Categoria, Proveedor;
        /// <summary>
        /// "PRV" plus nine uppercase hex characters from a new Guid gives a 12-character RFC such
        /// as PRV3F9A0C1B2, which is different on every run.
        /// </summary>
        public readonly string Rfc = "PRV" + Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper();

        /// <summary>
        /// The host is used only on the first call. Later calls return the existing instance and
        /// ignore their argument.
        /// </summary>
        public static ComprasBase De(MiratixHost host)
        {
            lock (candado)
                return unica ?? (unica = new ComprasBase(host));
        }

        private ComprasBase(MiratixHost host)
        {
            Client = host.Entrar();
            // A separate client logs in as admin only to read user.identity. Later member lists,
            // the cut opening and ProveedorPorBase all use this id.
            IdUsuario = (int)JObject.Parse(host.Factory.CreateClient()
                .GetStringAsync("api/kernel/security/usuarios/login?userName=admin&password=admin&workstation=PRUEBAS").Result)["user"]["identity"];
            // The unit type must exist before the unit, and the area before the warehouse, because
            // each later body carries the identity returned by the one before it.
            int tipo = Id(Guardar("api/inventario/unidades-medida-tipo/", new JObject { ["nombre"] = "Cuenta" }));
            Pieza = Id(Guardar("api/inventario/unidades-medida/", new JObject { ["nombre"] = "Pieza", ["idUnidadMedidaTipo"] = tipo, ["factor"] = 1, ["base"] = true }));
            int area = Id(Guardar("api/inventario/areas/", new JObject { ["nombre"] = "Recibo de compras" }));
            Almacen = Id(Guardar("api/inventario/almacenes/", new JObject { ["nombre"] = "Compras", ["idArea"] = area }));
            // The user is made a member of the warehouse with entry and exit rights before the
            // area's cut is opened for turn 0.
            Enviar(HttpMethod.Post, "api/inventario/almacenes/add-members?idAlmacen=" + Almacen,
                new JArray(new JObject { ["ID"] = IdUsuario, ["Entrada"] = true, ["Salida"] = true }));
            Enviar(HttpMethod.Get, "api/inventario/areas/abrir-corte?idArea=" + area + "&idTurno=0&idUsuario=" + IdUsuario, null);
            // The result is not kept. The record only needs to exist under its tag.
            Guardar("api/inventario/conceptos/", new JObject { ["nombre"] = "Entrada por compra", ["tipo"] = "E", ["tag"] = "PURCHASING_ENTRADA_COMPRA", ["automatico"] = true });
            Segmento = Id(Guardar("api/contabilidad/segmentosnegocio/", new JObject { ["nombre"] = "Compras" }));
            Divisa = DivisaMXN();

            Zona = Id(Guardar("api/compras/zonas-compra/", new JObject { ["nombre"] = "Zona norte" }));
            // The user is added to the zone, and the central, the supplier costs and the budgets
            // below all hang off this zone.
            Enviar(HttpMethod.Post, "api/compras/zonas-compra/add-user?IdZonaCompra=" + Zona, new JArray(new JObject { ["ID"] = IdUsuario }));
            Central = Id(Guardar("api/compras/centrales/", new JObject { ["nombre"] = "Central", ["idZonaCompra"] = Zona, ["idCaja"] = 1 }));
            CentroCosto = Id(Guardar("api/compras/centros-costo/", new JObject { ["nombre"] = "Operación", ["idSegmentoNegocio"] = Segmento }));
            Departamento = Id(Guardar("api/compras/departamentos/", new JObject { ["nombre"] = "Mantenimiento", ["tipoPresupuesto"] = "C", ["idCentroCosto"] = CentroCosto }));
            CentroRecepcion = Id(Guardar("api/compras/centros-recepcion/", new JObject { ["nombre"] = "Andén", ["idAlmacen"] = Almacen }));
            Servicio = Id(Guardar("api/compras/servicios/", new JObject { ["nombre"] = "Servicio de mantenimiento" }));
            Articulo = Id(Guardar("api/compras/articulos/", new JObject
            {
                ["nombre"] = "Tornillo",
                ["articuloStock"] = new JObject { ["nombre"] = "Tornillo", ["descripcion"] = "", ["gtin"] = "", ["idUnidadMedida"] = Pieza, ["metodoValuacion"] = "N" }
            }));
            // The category links the article and the service as ADDED rows, and the next call
            // attaches the category to the department.
            Categoria = Id(Guardar("api/compras/categorias-presupuestales/", new JObject
            {
                ["nombre"] = "Mantenimiento",
                ["articulos"] = new JArray(new JObject { ["ID"] = Articulo, ["State"] = "ADDED" }),
                ["servicios"] = new JArray(new JObject { ["ID"] = Servicio, ["State"] = "ADDED" })
            }));
            Enviar(HttpMethod.Post, "api/compras/departamentos/add-categoria-presupuestal?IdDepartamento=" + Departamento, new JArray(new JObject { ["ID"] = Categoria }));

            // IdUsuario is already set at this point, and ProveedorPorBase writes it as
            // @UserUpdate. The two cost records below use id 0 to create new rows: the service at
            // 150 with 30 days of credit, and the article at 10 per Pieza.
            Proveedor = ProveedorPorBase(Rfc, "Proveedor de prueba", "ventas@proveedor.mx");
            Enviar(HttpMethod.Post, "api/compras/proveedores/update-proveedor-servicio", new JObject
            {
                ["idProveedorServicio"] = 0, ["idProveedor"] = Proveedor, ["idZonaCompra"] = Zona, ["idServicio"] = Servicio, ["idDivisa"] = Divisa,
                ["costo"] = 150, ["diasCredito"] = 30, ["predeterminado"] = true
            });
            Enviar(HttpMethod.Post, "api/compras/proveedores/update-proveedor-articulo", new JObject
            {
                ["idProveedorArticulo"] = 0, ["idProveedor"] = Proveedor, ["idZonaCompra"] = Zona, ["idArticulo"] = Articulo, ["idDivisa"] = Divisa,
                ["costo"] = 10, ["idUnidadMedida"] = Pieza, ["predeterminado"] = true, ["articulo"] = new JObject { ["impuestos"] = new JArray() }
            });
        }

        /// <summary>
        /// Contabilidad busca la divisa del comprobante por su código en la sucursal 0.
        /// </summary>
        private int DivisaMXN()
        {
            // A success status means MXN already exists in branch 0 and its identity is used. Any
            // other status falls through to creating it.
            HttpResponseMessage r = Client.GetAsync("api/contabilidad/divisas/get-detail-code?idBranch=0&code=MXN").Result;
            if (r.IsSuccessStatusCode)
                return Id(JObject.Parse(r.Content.ReadAsStringAsync().Result));
            var info = (JObject)Enviar(HttpMethod.Get, "api/contabilidad/divisas/create", null);
            // Merge overwrites the template's fields with these values, so the currency is saved
            // with code MXN in branch 0.
            info.Merge(new JObject { ["code"] = "MXN", ["nombre"] = "Peso mexicano", ["decimales"] = 2, ["idCompany"] = 1, ["idBranch"] = 0 });
            return Id(Enviar(HttpMethod.Post, "api/contabilidad/divisas/update", info));
        }

        public int ProveedorPorBase(string rfc, string nombre, string correo)
        {
            // The connection is closed in finally, so it is released even when Execute throws.
            IDbConnection conexion = DataServices.OpenConnection();
            try
            {
                var sp = new StoredProcedure("Purchasing", "ProveedoresUPD", conexion, null);
                // @Id goes in as 0 and comes back as the new supplier's id through the InputOutput
                // direction.
                sp.Parameters.Add("@Id", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                sp.Parameters.Add("@Codigo", DbType.String).Value = rfc;
                sp.Parameters.Add("@IdEmpresa", DbType.Int32).Value = 1;
                sp.Parameters.Add("@IdSucursal", DbType.Int32).Value = 1;
                sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = IdUsuario;
                sp.Parameters.Add("@PCUpdate", DbType.String).Value = "PRUEBAS";
                sp.Parameters.Add("@Nombre", DbType.String).Value = nombre;
                sp.Parameters.Add("@Correo", DbType.String).Value = correo;
                sp.Execute();
                return (int)sp.Parameters["@Id"].Value;
            }
            finally
            {
                DataServices.CloseConnection(conexion);
            }
        }

        public static int Id(JToken info)
        {
            // The cast throws when "identity" is absent or not numeric. A null argument, which
            // Enviar returns for an empty body, fails as well.
            return (int)info["identity"];
        }

        public static string Codigo()
        {
            // "C" plus nine lowercase hex characters gives a fresh 10-character code such as
            // C3f9a0c1b2.
            return "C" + Guid.NewGuid().ToString("N").Substring(0, 9);
        }

        public JToken Enviar(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            // Both helpers block on .Result. The failure message carries the route and the
            // response body so that a failed assertion shows the server's error.
            HttpResponseMessage r = Pedir(metodo, ruta, cuerpo);
            string respuesta = r.Content.ReadAsStringAsync().Result;
            Assert.True(r.IsSuccessStatusCode, ruta + ": " + respuesta);
            // A blank or whitespace-only body gives null instead of a parse error.
            return respuesta.Trim() == string.Empty ? null : JToken.Parse(respuesta);
        }

        public string Error(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            // Returns the body of the failed response so a test can check the error text.
            HttpResponseMessage r = Pedir(metodo, ruta, cuerpo);
            Assert.False(r.IsSuccessStatusCode, ruta + " no falló");
            return r.Content.ReadAsStringAsync().Result;
        }

        private HttpResponseMessage Pedir(HttpMethod metodo, string ruta, JToken cuerpo)
        {
            var pedido = new HttpRequestMessage(metodo, ruta);
            // A null body sends the request with no content. Otherwise the token is sent as
            // compact UTF-8 JSON.
            if (cuerpo != null)
                pedido.Content = new StringContent(cuerpo.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");
            return Client.SendAsync(pedido).Result;
        }

        public JObject Nuevo(string ruta, JObject campos)
        {
            // The generated code and company, branch and sucursal 1 are set before Merge, so any
            // of these keys in campos replace them.
            var info = (JObject)Enviar(HttpMethod.Get, ruta + "create", null);
            info["code"] = Codigo();
            info["idCompany"] = 1;
            info["idBranch"] = 1;
            info["idSucursal"] = 1;
            info.Merge(campos);
            return info;
        }

        public JObject Guardar(string ruta, JObject campos)
        {
            // The route must end with "/", because "create" and "update" are appended to it
            // directly.
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", Nuevo(ruta, campos));
        }

        public JObject Documento(string ruta, JObject campos, params JObject[] partidas)
        {
            JObject doc = Nuevo(ruta, campos);
            // This changes the caller's own objects, marking each one ADDED. Any existing details
            // in the template are replaced.
            foreach (JObject p in partidas)
                p["State"] = "ADDED";
            doc["details"] = new JArray(partidas);
            return (JObject)Enviar(HttpMethod.Post, ruta + "update", doc);
        }

        public void Avanzar(string ruta, string id, int paso)
        {
            // The step is posted with an empty JSON object as the body.
            Enviar(HttpMethod.Post, ruta + "next-step?documentID=" + id + "&idWorkflowStep=" + paso, new JObject());
        }

        /// <summary>
        /// Presupuesto autorizado del departamento para la categoría, con un solo concepto por el monto.
        /// </summary>
        public string Presupuesto(decimal monto)
        {
            // A fresh code is used as the period id. The single line and its one concept use ID 0
            // and ADDED to mark them as new.
            JObject p = Documento("api/compras/presupuestos/", new JObject
            {
                ["idDepartamento"] = Departamento, ["idPeriodo"] = Codigo(), ["fechaPeriodo"] = DateTime.Today
            }, new JObject
            {
                ["ID"] = 0, ["IdCategoriaPresupuestal"] = Categoria,
                ["Conceptos"] = new JArray(new JObject { ["ID"] = 0, ["Descripcion"] = "General", ["MontoPresupuesto"] = monto, ["State"] = "ADDED" })
            });
            // The budget is saved first and then moved to workflow step 1. Its identity is
            // returned as a string.
            Avanzar("api/compras/presupuestos/", (string)p["identity"], 1);
            return (string)p["identity"];
        }

        /// <summary>
        /// Guarda un CFDI de ingreso del proveedor (comprobantes/save) y devuelve el comprobante de compras.
        /// </summary>
        public JObject Comprobante(string rfc, decimal subtotal)
        {
            // The uppercase UUID is kept so the saved result can be compared with it after
            // posting.
            string uuid = Guid.NewGuid().ToString().ToUpper();
            // SubTotal, Total, ValorUnitario and Importe all carry the same amount, so the invoice
            // has one concept and no taxes. The folio is random between 1 and 99998.
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
                + "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" Version=\"3.3\""
                + " Serie=\"F\" Folio=\"" + new Random().Next(1, 99999) + "\" Fecha=\"" + DateTime.Today.ToString("yyyy-MM-dd") + "T10:00:00\" Sello=\"c2VsbG8=\""
                + " FormaPago=\"03\" NoCertificado=\"00001000000400000001\" Certificado=\"Y2VydA==\" SubTotal=\"" + subtotal + "\" Moneda=\"MXN\""
                + " Total=\"" + subtotal + "\" TipoDeComprobante=\"I\" MetodoPago=\"PUE\" LugarExpedicion=\"64000\">"
                + "<cfdi:Emisor Rfc=\"" + rfc + "\" Nombre=\"Proveedor de prueba\" RegimenFiscal=\"601\"/>"
                + "<cfdi:Receptor Rfc=\"EMP010101AAA\" Nombre=\"Empresa Miratix\" UsoCFDI=\"G03\"/>"
                + "<cfdi:Conceptos><cfdi:Concepto ClaveProdServ=\"72101500\" Cantidad=\"1\" ClaveUnidad=\"E48\" Descripcion=\"Compra\""
                + " ValorUnitario=\"" + subtotal + "\" Importe=\"" + subtotal + "\"/></cfdi:Conceptos>"
                + "<cfdi:Complemento><tfd:TimbreFiscalDigital Version=\"1.1\" UUID=\"" + uuid + "\" FechaTimbrado=\"" + DateTime.Today.ToString("yyyy-MM-dd")
                + "T10:05:00\" RfcProvCertif=\"SAT970701NN3\" SelloCFD=\"c2VsbG8=\" NoCertificadoSAT=\"00001000000400000002\" SelloSAT=\"c2F0\"/></cfdi:Complemento>"
                + "</cfdi:Comprobante>";
            // The whole XML is sent as one JSON string value, not as an object.
            var c = (JObject)Enviar(HttpMethod.Post, "api/compras/comprobantes/save?idProveedor=0&idEmpresa=1&idSucursal=1", new JValue(xml));
            // The test fails if the saved comprobante reports a different UUID than the one inside
            // the XML.
            Assert.Equal(uuid, (string)c["comprobanteBase"]["timbreFiscal"]["uuid"]);
            return c;
        }
    }
}

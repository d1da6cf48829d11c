/*
 * Turns route catalog data into XML strings through overrides of DeviceTraslator's Generar
 * methods. Each override gets one DataTable, puts it in a DataSet whose name becomes the XML root,
 * and returns DataSet.GetXml. GenerarRutas builds its one-row table here from the cached route
 * detail. The other overrides take their table from a Cargar helper inherited from
 * DeviceTraslator. The session, connection and transaction given to the constructor go to the
 * base, and GenerarRutas reads Session and Connection from there.
 */
using System;
using Miratix.Kernel.Security;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Business.Inventario;

namespace Miratix.Business.Distribucion
{
    public partial class WorkaboutProTraslator : DeviceTraslator
    {
        public WorkaboutProTraslator(SessionInfo Session, IDbConnection connection, IDbTransaction transaction):base (Session, connection, transaction){}

        public override string GenerarRutas(int idRutaPreventa)
        {
            // Output is one root element, dsRutas, holding a single Rutas element for the
            // requested route.
            DataSet data = new DataSet("dsRutas");
            DataTable tableRutas = new DataTable("Rutas");
            DataColumn columnID = new DataColumn("IdRuta", typeof(int));
            DataColumn columnText = new DataColumn("Ruta", typeof(string));
            DataColumn columnFirma = new DataColumn("Firmada", typeof(bool))
            {
                DefaultValue = false
            };

            // GetXml writes child elements in column order, so these three Add calls fix the XML
            // order as Ruta, Firmada, IdRuta. For a route with Identity 7 and Code R07, the Rutas
            // element holds Ruta R07, then Firmada false, then IdRuta 7.
            tableRutas.Columns.Add(columnText);
            tableRutas.Columns.Add(columnFirma);
            tableRutas.Columns.Add(columnID);

            data.Tables.Add(tableRutas);

            DataRow newRow = tableRutas.NewRow();
            // The route is read through GetDetailFromCache with a service built on the shared
            // connection. That service is not given the transaction passed to the constructor.
            RutasPreventaService routeService = new RutasPreventaService(Session.SessionID, Connection);
            RutasPreventaInfo routerInf = routeService.GetDetailFromCache(idRutaPreventa);

            newRow["IdRuta"] = routerInf.Identity;
            newRow["Ruta"] = routerInf.Code;
            // Set explicitly even though the column default is already false.
            newRow["Firmada"] = false;

            tableRutas.Rows.Add(newRow);
            return data.GetXml();
        }
        public override string GenerarClientes(int idRutaPreventa, DateTime fecha)
        {
            DataTable tableClientes = CargarClientes(idRutaPreventa, fecha);

            // The DataSet name becomes the XML root element, so each override fixes the root name
            // the reader of that document expects.
            DataSet data = new DataSet("dsCliente");

            // Adding a table that already belongs to another DataSet throws ArgumentException, so
            // each Cargar helper has to return a table not yet attached to one.
            data.Tables.Add(tableClientes);
            return data.GetXml();
        }
        public override string GenerarProductos(int idRutaPreventa, int idSucursal)
        {
            DataTable tableProductos = CargarProductos(idRutaPreventa, idSucursal);
            DataSet data = new DataSet("dsProductos");

            data.Tables.Add(tableProductos);
            return data.GetXml();
        }
        public override string GenerarListaPrecios(int idRutaPreventa, DateTime fecha)
        {
            DataTable tableListaPreios = CargarListraPrecios(idRutaPreventa, fecha);
            DataSet data = new DataSet("dsListaPrecios");

            data.Tables.Add(tableListaPreios);
            return data.GetXml();
        }
        public override string GenerarListaComodatos(int idRutaPreventa, DateTime fecha)
        {
            DataTable tableComodato = CargarComodatos(idRutaPreventa, fecha);
            DataSet data = new DataSet("dsComodatos");

            data.Tables.Add(tableComodato);
            return data.GetXml();
        }
        public override string GenerarTiposVales(int idSucursal, DateTime fecha)
        {
            DataTable tableTVales = CargarTiposVales(idSucursal, fecha);
            DataSet data = new DataSet("dsTiposVale");

            data.Tables.Add(tableTVales);
            return data.GetXml();
        }
        /// <summary>
        /// Takes no route, branch or date, unlike the other overrides; the table comes from
        /// CargarTiposPedidos alone.
        /// </summary>
        public override string GenerarTiposPedidos()
        {
            DataTable tableTVales = CargarTiposPedidos();
            DataSet data = new DataSet("dsTiposPedido");

            data.Tables.Add(tableTVales);
            return data.GetXml();
        }
        public override string GenerarPrestamos(int idSucursal)
        {
            DataTable tablePrestamos = CargarPrestamos(idSucursal);
            DataSet data = new DataSet("dsPrestamos");

            data.Tables.Add(tablePrestamos);
            return data.GetXml();
        }
        public override string GenerarFirmas(int idSucursal)
        {
            DataTable tableFirmas = CargarFirmas(idSucursal);
            DataSet data = new DataSet("dsFirmas");

            data.Tables.Add(tableFirmas);
            return data.GetXml();
        }
        public override string GenerarEventos()
        {
            DataTable tableEventos = CargarEventos();
            DataSet data = new DataSet("dsEventos");

            data.Tables.Add(tableEventos);
            return data.GetXml();
        }
        public override string GenerarPromociones(int idSucursal, DateTime fecha, string periodo)
        {
            DataTable tablePromociones = CargarPromociones(idSucursal, fecha, periodo);
            DataSet data = new DataSet("dsPromociones");

            data.Tables.Add(tablePromociones);
            return data.GetXml();
        }

        /// <summary>
        /// Same inputs as GenerarPromociones but loads through CargarArticulosPromociones into a
        /// dsPromocionesArticulos root, so the two XML documents come from separate calls.
        /// </summary>
        public override string GenerarPromocionesArticulos(int idSucursal, DateTime fecha, string periodo)
        {
            DataTable tablePromociones = CargarArticulosPromociones(idSucursal, fecha, periodo);
            DataSet data = new DataSet("dsPromocionesArticulos");

            data.Tables.Add(tablePromociones);
            return data.GetXml();
        }
    }
}

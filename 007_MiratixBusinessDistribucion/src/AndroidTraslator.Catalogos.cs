/*
 * Builds the catalog payloads for an Android device. Each Generar method loads a table through an
 * inherited Cargar method and passes it to ToXml with a fixed DataSet name, so the device gets
 * that name as the XML root and the table name as each row's element. Routes are the exception:
 * GenerarRutas builds a one-row table itself from the cached route. Reading orders or deliveries
 * in the device format is refused with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Los catálogos del dispositivo Android: cada uno es la tabla que carga DeviceTraslator, tal cual, en el XML de
    /// un DataSet con el mismo nombre que usa WorkaboutProTraslator.
    /// </summary>
    public partial class AndroidTraslator
    {
        public override string GenerarClientes(int idRutaPreventa, DateTime fecha)
        {
            // DataSet.Tables.Add rejects a table that already belongs to another DataSet, so each
            // call needs a table that no DataSet holds yet.
            return ToXml("dsCliente", CargarClientes(idRutaPreventa, fecha));
        }

        public override string GenerarProductos(int idRutaPreventa, int idSucursal)
        {
            return ToXml("dsProductos", CargarProductos(idRutaPreventa, idSucursal));
        }

        public override string GenerarFirmas(int idSucursal)
        {
            return ToXml("dsFirmas", CargarFirmas(idSucursal));
        }

        public override string GenerarRutas(int idRutaPreventa)
        {
            // The table name Rutas becomes the row element under the dsRutas root.
            DataTable tableRutas = new DataTable("Rutas");
            tableRutas.Columns.Add("Ruta", typeof(string));
            // Firmada defaults to false, and the row below also sets it to false, so every
            // generated route goes out unsigned.
            tableRutas.Columns.Add(new DataColumn("Firmada", typeof(bool)) { DefaultValue = false });
            tableRutas.Columns.Add("IdRuta", typeof(int));
            // Read from RutasPreventaService's cache on this translator's connection and
            // transaction. For example, a route with Code "R12" and Identity 7 produces the single
            // row (R12, false, 7).
            RutasPreventaInfo ruta = new RutasPreventaService(Session.SessionID, Connection, Transaction).GetDetailFromCache(idRutaPreventa);
            tableRutas.Rows.Add(ruta.Code, false, ruta.Identity);
            return ToXml("dsRutas", tableRutas);
        }

        public override string GenerarTiposVales(int idSucursal, DateTime fecha)
        {
            return ToXml("dsTiposVale", CargarTiposVales(idSucursal, fecha));
        }

        public override string GenerarEventos()
        {
            return ToXml("dsEventos", CargarEventos());
        }

        public override string GenerarTiposPedidos()
        {
            return ToXml("dsTiposPedido", CargarTiposPedidos());
        }

        public override string GenerarPromociones(int idSucursal, DateTime fecha, string periodo)
        {
            return ToXml("dsPromociones", CargarPromociones(idSucursal, fecha, periodo));
        }

        public override string GenerarPrestamos(int idSucursal)
        {
            return ToXml("dsPrestamos", CargarPrestamos(idSucursal));
        }

        public override string GenerarPromocionesArticulos(int idSucursal, DateTime fecha, string periodo)
        {
            return ToXml("dsPromocionesArticulos", CargarArticulosPromociones(idSucursal, fecha, periodo));
        }

        public override string GenerarListaPrecios(int idRutaPreventa, DateTime fecha)
        {
            return ToXml("dsListaPrecios", CargarListraPrecios(idRutaPreventa, fecha));
        }

        public override string GenerarListaComodatos(int idRutaPreventa, DateTime fecha)
        {
            return ToXml("dsComodatos", CargarComodatos(idRutaPreventa, fecha));
        }

        public override string GenerarClientesAutorizados(int idRutaPreventa, DateTime fecha)
        {
            return ToXml("dsClientesAutorizados", CargarClientesAutorizados(idRutaPreventa, fecha));
        }

        public override string GenerarAutorizados(int idRutaPreventa, DateTime fecha)
        {
            return ToXml("dsAutorizados", CargarAutorizados(idRutaPreventa, fecha));
        }

        public override string GenerarCuotasPreventa(int idRutaPreventa, DateTime fecha)
        {
            return ToXml("dsCuotasPreventa", CargarCuotasPreventa(idRutaPreventa, fecha));
        }

        public override string GenerarProductosExistencia(int idRutaPreventa, int idSucursal)
        {
            return ToXml("dsProductosExistencia", CargarProductosExistencia(idRutaPreventa, idSucursal));
        }

        public override string GenerarPromocionesControladas(RutasPreventaInfo RutaInf, DateTime fecha, string periodo)
        {
            // Takes the whole RutasPreventaInfo because the loader sends both its IdBranch and its
            // Identity.
            return ToXml("dsPromocionesControladas", CargarPromocionesControladas(RutaInf, fecha, periodo));
        }

        public override string GenerarPromocionesArticulosControlados(RutasPreventaInfo RutaInf, DateTime fecha, string periodo)
        {
            return ToXml("dsPromocionesArticulosControlados", CargarArticulosPromocionesControladas(RutaInf, fecha, periodo));
        }

        public override List<PedidoPDA> GenerarPedidos(int idSucursal, string info)
        {
            // idSucursal and info are ignored; the call always throws the NotSupportedException
            // that SinLecturaDispositivo builds, with "pedidos" in its message.
            throw SinLecturaDispositivo("pedidos");
        }

        public override List<RepartoPDA> GenerarRepartos(int idSucursal, string info)
        {
            // Same refusal as GenerarPedidos, naming repartos.
            throw SinLecturaDispositivo("repartos");
        }
    }
}

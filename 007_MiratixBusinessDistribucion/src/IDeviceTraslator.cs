/*
 * Declares one contract whose members mostly turn a route id, branch id, date or period into a
 * string. Two members work the other way: they take a branch id plus a string and return lists of
 * PedidoPDA and RepartoPDA objects.
 */
using System;
using System.Collections.Generic;

namespace Miratix.Business.Distribucion
{
    public interface IDeviceTraslator
    {
        string GenerarClientes(int idRutaPreventa, DateTime fecha);
        string GenerarClientesAutorizados(int idRutaPreventa, DateTime fecha);
        string GenerarProductos(int idRutaPreventa, int idSucursal);
        string GenerarProductosExistencia(int idRutaPreventa, int idSucursal);
        string GenerarFirmas(int idSucursal);
        string GenerarRutas(int idRutaPreventa);
        string GenerarTiposVales(int idSucursal, DateTime fecha);
        /// <summary>
        /// Takes no arguments, so the string it returns cannot depend on a route, branch or date.
        /// </summary>
        string GenerarEventos();
        string GenerarTiposPedidos();
        /// <summary>
        /// Here the string is an input, read together with the branch id to build the order list.
        /// </summary>
        List<PedidoPDA> GenerarPedidos(int idSucursal, string info);
        List<RepartoPDA> GenerarRepartos(int idSucursal, string info);
        string GenerarPromociones(int idSucursal, DateTime fecha, string periodo);
        /// <summary>
        /// Takes a whole RutasPreventaInfo rather than the plain id that GenerarPromociones takes,
        /// so implementations can read more than the route id.
        /// </summary>
        string GenerarPromocionesControladas(RutasPreventaInfo RutaInf, DateTime fecha, string periodo);
        string GenerarPrestamos(int idSucursal);
        string GenerarPromocionesArticulos(int idSucursal, DateTime fecha, string periodo);
        string GenerarPromocionesArticulosControlados(RutasPreventaInfo RutaInf, DateTime fecha, string periodo);
        string GenerarListaPrecios(int idRutaPreventa, DateTime fecha);
        string GenerarListaComodatos(int idRutaPreventa, DateTime fecha);
        string GenerarAutorizados(int idRutaPreventa, DateTime fecha);
        string GenerarCuotasPreventa(int idRutaPreventa, DateTime fecha);
    }
}

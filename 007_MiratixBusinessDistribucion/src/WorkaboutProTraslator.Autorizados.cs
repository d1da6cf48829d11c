/*
 * Completes the partial WorkaboutProTraslator with six catalog generators and two device readers.
 * Each generator loads its data with the matching Cargar method and passes it to ToXml under a
 * fixed dataset name. The readers of pedidos and repartos always throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Los catálogos de WorkaboutProTraslator que faltaban, con el mismo formato (XML de DataSet) que los demás.
    /// </summary>
    public partial class WorkaboutProTraslator
    {
        /// <summary>
        /// Each generator pairs one Cargar method with its own dataset name. The Generar methods in
        /// this file differ only in that pair and in the arguments they pass through unchanged.
        /// </summary>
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

        /// <summary>
        /// The two promotion generators take the whole RutasPreventaInfo and a periodo string
        /// instead of a route ID, and hand both to their loader as they are.
        /// </summary>
        public override string GenerarPromocionesControladas(RutasPreventaInfo RutaInf, DateTime fecha, string periodo)
        {
            return ToXml("dsPromocionesControladas", CargarPromocionesControladas(RutaInf, fecha, periodo));
        }

        public override string GenerarPromocionesArticulosControlados(RutasPreventaInfo RutaInf, DateTime fecha, string periodo)
        {
            return ToXml("dsPromocionesArticulosControlados", CargarArticulosPromocionesControladas(RutaInf, fecha, periodo));
        }

        /// <summary>
        /// This translator cannot read orders sent by a device. The call throws the exception built
        /// by SinLecturaDispositivo, so idSucursal and info are never read.
        /// </summary>
        public override List<PedidoPDA> GenerarPedidos(int idSucursal, string info)
        {
            throw SinLecturaDispositivo("pedidos");
        }

        public override List<RepartoPDA> GenerarRepartos(int idSucursal, string info)
        {
            throw SinLecturaDispositivo("repartos");
        }
    }
}

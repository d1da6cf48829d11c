using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// Catálogos de DeviceTraslator que no tenían carga propia (autorizados, cuotas, existencias y promociones
    /// controladas), con las mismas reglas que los demás: una función de Distribution por catálogo, la tabla con
    /// el nombre del catálogo y cada catálogo como el XML de un DataSet.
    /// </summary>
    public abstract partial class DeviceTraslator
    {
        protected DataTable CargarClientesAutorizados(int idRutaPreventa, DateTime fecha)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL(SchemaName.Distribution, "fxDeviceClientesAutorizadosSEL", Connection, Transaction);
                fx.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                return fx.GetTable("ClientesAutorizados");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de clientes autorizados.", ex);
            }
        }

        protected DataTable CargarAutorizados(int idRutaPreventa, DateTime fecha)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL(SchemaName.Distribution, "fxDeviceAutorizadosSEL", Connection, Transaction);
                fx.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                return fx.GetTable("Autorizados");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de autorizados.", ex);
            }
        }

        protected DataTable CargarCuotasPreventa(int idRutaPreventa, DateTime fecha)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL(SchemaName.Distribution, "fxDeviceCuotasPreventaSEL", Connection, Transaction);
                fx.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                return fx.GetTable("CuotasPreventa");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener las cuotas de preventa.", ex);
            }
        }

        protected DataTable CargarProductosExistencia(int idRutaPreventa, int idSucursal)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL(SchemaName.Distribution, "fxDeviceProductosExistenciaSEL", Connection, Transaction);
                fx.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = idRutaPreventa;
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                return fx.GetTable("ProductosExistencia");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la existencia de los productos.", ex);
            }
        }

        /// <summary>
        /// Las promociones controladas se asignan por ruta: además de la sucursal se manda la ruta.
        /// </summary>
        protected DataTable CargarPromocionesControladas(RutasPreventaInfo rutaInf, DateTime fecha, String periodo)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL(SchemaName.Distribution, "fxPromocionesControladasVigentesCBO", Connection, Transaction);
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = rutaInf.IdBranch;
                fx.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = rutaInf.Identity;
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                fx.Parameters.Add("@Periodo", DbType.String).Value = periodo;
                return fx.GetTable("PromocionesControladas");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de promociones controladas.", ex);
            }
        }

        /// <summary>
        /// Las promociones controladas se asignan por ruta: además de la sucursal se manda la ruta.
        /// </summary>
        protected DataTable CargarArticulosPromocionesControladas(RutasPreventaInfo rutaInf, DateTime fecha, String periodo)
        {
            try
            {
                FunctionSQL fx = new FunctionSQL(SchemaName.Distribution, "fxPromocionesControladasVigentesArtCBO", Connection, Transaction);
                fx.Parameters.Add("@IdSucursal", DbType.Int32).Value = rutaInf.IdBranch;
                fx.Parameters.Add("@IdRutaPreventa", DbType.Int32).Value = rutaInf.Identity;
                fx.Parameters.Add("@Fecha", DbType.DateTime).Value = fecha;
                fx.Parameters.Add("@Periodo", DbType.String).Value = periodo;
                return fx.GetTable("PromocionesArticulosControlados");
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener la lista de artículos de las promociones controladas.", ex);
            }
        }

        /// <summary>
        /// El catálogo tal como lo lee el dispositivo: el XML de un DataSet con la tabla cargada.
        /// </summary>
        protected static string ToXml(string dataSetName, DataTable table)
        {
            DataSet data = new DataSet(dataSetName);
            data.Tables.Add(table);
            return data.GetXml();
        }

        /// <summary>
        /// Los dispositivos ya no mandan pedidos ni repartos en el formato de PedidoPDA/RepartoPDA (clases sin datos):
        /// los pedidos llegan en JSON por PedidoFacade.EncolarPedidosDispositivo y CreateFromJson.
        /// </summary>
        protected static NotSupportedException SinLecturaDispositivo(string tipo)
        {
            return new NotSupportedException("El dispositivo no envía " + tipo + " en este formato; los pedidos se reciben en JSON (PedidoFacade.EncolarPedidosDispositivo).");
        }
    }
}

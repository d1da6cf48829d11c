/*
 * Front end for service catalog operations: loading and updating a service's prices per price list
 * and its discounts per discount group, and calculating a service price. Each method validates the
 * session, opens a connection into the inherited Connection property, builds a ServicioService on
 * it, delegates, routes errors to HandlException and closes the connection in finally. The load
 * and update methods keep the new service in the inherited Service property, while CalcularPrecio
 * uses a local one.
 */
using System;
using Miratix.Kernel.Business;
using System.Data;
using System.Data.SqlClient;
using Miratix.Data;

namespace Miratix.Business.Ventas
{
    public class ServicioFacade : CatalogFacade<ServicioInfo, ServicioService>
    {
        public ServicioFacade()
            : base(new ServicioService()) { }

        public DataTable LoadServicioListaPrecios(Guid SessionID, int IdEmpresa, int idServicio)
        {
            // Validation sits outside the try, so a failure there reaches the caller directly and
            // no connection is opened.
            ValidateSession(SessionID);
            DataTable dt = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();

                // Replaces the inherited Service with one bound to this session and connection; it
                // stays on the facade after the call.
                base.Service = new ServicioService(SessionID, base.Connection);
                dt = Service.LoadServicioListaPrecios(IdEmpresa, idServicio);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }

            // If HandlException returns rather than throwing, the caller gets the empty table
            // created above.
            return dt;
        }

        public bool UpdateServicioListaPrecios(Guid sessionID, int ID, int idServicio, decimal Precio, int IdDivisa)
        {
            bool result = false;
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ServicioService(sessionID, Connection);
                // No transaction is begun here; if an error is handled without being rethrown, the
                // result stays false.
                result = Service.UpdateServicioListaPrecios(ID, idServicio, Precio, IdDivisa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }
        public DataTable LoadServicioGrupoDescuento(Guid SessionID, int IdEmpresa, int idServicio)
        {
            ValidateSession(SessionID);
            DataTable dt = new DataTable();

            try
            {
                Connection = DataServices.OpenConnection();

                base.Service = new ServicioService(SessionID, base.Connection);
                dt = Service.LoadServicioGrupoDescuento(IdEmpresa, idServicio);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }

            return dt;
        }

        /// <summary>
        /// The five discount percentages are passed to the service in the same order for the given
        /// row id.
        /// </summary>
        public bool UpdateServicioGrupoDescuento(Guid sessionID, int ID, int idServicio, decimal PorcentajeDescuento1, decimal PorcentajeDescuento2, decimal PorcentajeDescuento3, decimal PorcentajeDescuento4, decimal PorcentajeDescuento5)
        {
            bool result = false;
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new ServicioService(sessionID, Connection);
                result = Service.UpdateServicioGrupoDescuento(ID, idServicio, PorcentajeDescuento1, PorcentajeDescuento2, PorcentajeDescuento3, PorcentajeDescuento4, PorcentajeDescuento5);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return result;
        }

        /// <summary>
        /// Calculates a service price for a customer in a sales zone, handing the service
        /// precioBruto, which is 0 unless given.
        /// </summary>
        public PrecioInfo CalcularPrecio(Guid sessionID, int idServicio, int idCliente, int idEmpresa, int idZonaVenta, decimal precioBruto = 0)
        {
            PrecioInfo info = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ServicioService service = new ServicioService(sessionID, Connection);
                info = service.CalcularPrecio(idServicio, idCliente, idEmpresa, idZonaVenta, precioBruto);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
            // Null when the calculation failed and HandlException did not throw.
            return info;
        }

        /// <summary>
        /// Same calculation, with the price list and discount group given directly instead of a
        /// customer.
        /// </summary>
        public PrecioInfo CalcularPrecio(Guid sessionID, int idServicio, int idListaPrecios, int idGrupoDescuentos, int idEmpresa, int idZonaVenta, decimal precioBruto = 0)
        {
            PrecioInfo info = null;
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                ServicioService service = new ServicioService(sessionID, Connection);
                info = service.CalcularPrecio(idServicio, idListaPrecios, idGrupoDescuentos, idEmpresa, idZonaVenta, precioBruto);
            }
            catch (Exception ex) { HandlException(ex); }
            finally { DataServices.CloseConnection(Connection); }
            return info;
        }
    }
}

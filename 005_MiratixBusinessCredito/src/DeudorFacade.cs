/*
 * Each public method runs debtor operations behind a session check. It validates the session,
 * opens a database connection into the inherited Connection property, builds a DeudorService on
 * that connection and delegates a single call. The connection is closed in a finally block whether
 * or not the call succeeded. Connection is instance state that each call overwrites, so the
 * service must be created after OpenConnection has run.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using Miratix.Data;

namespace Miratix.Business.Credito
{
    public class DeudorFacade : CatalogFacade<DeudorInfo, DeudorService>
    {
        /// <summary>
        /// Errors from the service are passed to HandlException instead of propagating directly
        /// from this method.
        /// </summary>
        public void DeudorClearCache(Guid sessionID, int idDeudor)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                // Servicio de negocio
                DeudorService service = new DeudorService(sessionID, Connection);
                // Actualización de la información en la operación del servicio
                service.ClearCache(idDeudor);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public System.Collections.Generic.List<DeudorItem> LoadBloqueados(Guid sessionID, int IdEmpresa, DateTime Fecha)
        {
            ValidateSession(sessionID);
            // Starts as null, so if the service throws and HandlException returns without
            // throwing, the caller gets null instead of a list.
            System.Collections.Generic.List<DeudorItem> deudores = null;
            try
            {
                Connection = DataServices.OpenConnection();

                //// Servicio de negocio
                Service = new DeudorService(sessionID, Connection);

                //// Actualización de la información en la operación del servicio
                deudores = Service.LoadBloqueados(IdEmpresa, Fecha);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                //// Cerrando la conexión a la base de datos
                DataServices.CloseConnection(Connection);
            }
            return deudores;
        }


        public void Desbloquear(Guid sessionID, int IdDeudor, DateTime Fecha)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                DeudorService service = new DeudorService(sessionID, Connection);
                service.Desbloquear(IdDeudor, Fecha);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

        }

        /// <summary>
        /// The base receives a session-less service, while every operation method builds its own
        /// service bound to the caller's session and a freshly opened connection.
        /// </summary>
        public DeudorFacade() : base(new DeudorService())
        {
        }

        /// <summary>
        /// Only this method hands the service the inherited Transaction along with the connection.
        /// </summary>
        public void BloquearDeudores(Guid sessionID, DateTime Fecha, int IdEmpresa)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();

                // Servicio de negocio
                DeudorService service = new DeudorService(sessionID, Connection, Transaction);
                // Actualización de la información en la operación del servicio
                service.BloquearDeudores(Fecha, IdEmpresa);
            }
            catch (Exception ex)
            {
                // This method rethrows to the caller rather than using HandlException, and the
                // finally block still closes the connection.
                throw ex;
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }
}

/*
 * Runs resource assignment, listing and removal for maintenance orders as session-checked calls
 * that each open their own connection. Each call validates the session, opens a connection into
 * the facade's inherited Connection member, builds a fresh OrdenService bound to it and delegates
 * to the service method of the same name. Assignment and removal run inside a transaction that is
 * committed on success and rolled back on error; the listing uses no transaction. The outer
 * finally closes the connection on every path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Business.Inventario;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Common;

namespace Miratix.Business.Mantenimiento
{
	public class OrdenFacade: DocumentFacade<OrdenInfo, OrdenDetail, OrdenService>
	{
        public void AsignarRecurso(Guid sessionID, string idOrden, int idRecurso)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();

                    // The service receives the open transaction, so the stored procedure runs
                    // inside it and Commit makes the change permanent.
                    Service = new OrdenService(sessionID, Connection, Transaction);
                    Service.AsignarRecurso(idOrden, idRecurso);

                    Transaction.Commit();
                }
                catch (Exception exc)
                {
                    // Rollback undoes the change before the exception is passed to HandlException;
                    // the outer finally still closes the connection.
                    Transaction.Rollback();
                    HandlException(exc);
                }
            }
            catch (Exception exc) { HandlException(exc); }
            finally { DataServices.CloseConnection(Connection); }
        }

        public List<RecursoItem> Recursos(Guid sessionID, string idOrden)
        {
            ValidateSession(sessionID);

            List<RecursoItem> recursos = null;

            try
            {
                Connection = DataServices.OpenConnection();
                Service = new OrdenService(sessionID, Connection);
                DataTable dt = new DataTable();
                dt = Service.Recursos(idOrden);

                // Each row of the returned table is mapped to a RecursoItem. If HandlException
                // handles an exception without rethrowing it, recursos is still null and null is
                // returned.
                recursos = DataTableUtils.ToList<RecursoItem>(dt); ;
            }
            catch (Exception exc) { HandlException(exc); }
            finally { DataServices.CloseConnection(Connection); }

            return recursos;
        }

        public void DesasignarRecurso(Guid sessionID, string idOrden, int idRecurso)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();

                    Service = new OrdenService(sessionID, Connection, Transaction);
                    Service.DesasignarRecurso(idOrden, idRecurso);

                    Transaction.Commit();
                }
                catch (Exception exc)
                {
                    Transaction.Rollback();
                    HandlException(exc);
                }
            }
            catch (Exception exc) { HandlException(exc); }
            finally { DataServices.CloseConnection(Connection); }
        }

        /// <summary>
        /// The base facade gets a service with an empty session and no connection; each method
        /// above builds its own session-bound service instead.
        /// </summary>
        public OrdenFacade(): base(new OrdenService()) {}
    }
}

/*
 * Exposes turno operations to callers by wrapping TurnoService calls in a session check and a
 * connection opened per call. Each method validates the session first, opens a connection into the
 * inherited Connection field and builds a TurnoService bound to it, also bound to a transaction in
 * the two write methods. It then closes the connection in finally, whatever the outcome.
 * Exceptions go to HandlException instead of propagating from here. Both write methods go through
 * TurnoEmpleadoUpdate: one assigns a turno to many employees, the other clears it for one
 * employee.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
using System.Data;

namespace Miratix.Business.RH
{
    public class TurnoFacade : CatalogFacade<TurnoInfo, TurnoService>
    {
        #region Public Methods

        public DataTable LoadList(Guid sessionID)
        {
            this.ValidateSession(sessionID);

            // Stays null if the service call throws and HandlException returns without rethrowing,
            // so callers may receive null.
            DataTable dt = null;

            try
            {
                Connection = DataServices.OpenConnection();

                // Replaces the inherited Service with one bound to the freshly opened connection;
                // the instance built in the constructor has an empty session and no connection.
                this.Service = new TurnoService(sessionID, Connection);

                dt = this.Service.LoadList();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Obtiene los empleados del turno
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idTurno"></param>
        /// <param name="idSucursal"></param>
        /// <returns></returns>
        public DataTable GetEmpleadosByTurno(Guid sessionID, int idTurno, int idSucursal)
        {
            this.ValidateSession(sessionID);

            DataTable dt = null;

            try
            {
                Connection = DataServices.OpenConnection();

                this.Service = new TurnoService(sessionID, Connection);

                dt = this.Service.GetEmpleadosByTurno(idTurno, idSucursal);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return dt;
        }

        /// <summary>
        /// Método que agrega el turno a los empleados
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idTurno"></param>
        /// <param name="empleados"></param>
        public void AddTurnoEmpleado(Guid sessionID, int idTurno, EmpleadoItem[] empleados)
        {
            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                // All employee updates share one transaction, and Commit runs only after every
                // TurnoEmpleadoUpdate succeeds, so a failure part way through never reaches the
                // commit. An empty array commits a transaction with no updates.
                Transaction = Connection.BeginTransaction();

                // A local service is used here, so the inherited Service keeps whatever the last
                // read method assigned.
                var service = new TurnoService(sessionID, Connection, Transaction);

                foreach (var empleado in empleados)
                {
                    service.TurnoEmpleadoUpdate(empleado.ID, idTurno);
                }

                Transaction.Commit();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Método que retira el turno a un empleado
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="idEmpleado"></param>
        public void RemoveTurnoEmpleado(Guid sessionID, int idEmpleado)
        {
            this.ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                Transaction = Connection.BeginTransaction();

                var service = new TurnoService(sessionID, Connection, Transaction);
                // Reuses the same assignment procedure as AddTurnoEmpleado, with turno 0, instead
                // of a separate removal call.
                service.TurnoEmpleadoUpdate(idEmpleado, 0);

                Transaction.Commit();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        #endregion

        #region Constructors

        public TurnoFacade() : base(new TurnoService())
        { }

        #endregion
    }
}

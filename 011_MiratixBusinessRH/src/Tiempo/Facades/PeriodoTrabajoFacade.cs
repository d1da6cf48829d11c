using Miratix.Data;
using Miratix.Kernel;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Business.RH.Tiempo.Facades
{
    /// <summary>
    /// Each facade method opens its own connection and always closes it in finally. Errors go to
    /// HandlException instead of reaching the caller directly.
    /// </summary>
    public class PeriodoTrabajoFacade: Facade
    {
        /// <summary>
        /// Obtiene la lista de periodos de trabajo
        /// </summary>
        /// <param name="sessionID">Id de sesión requerida</param>
        /// <param name="idEmpleado">Id de empleado a consultar</param>
        /// <param name="fechaIni">Fecha inicio del rango a consultar</param>
        /// <param name="fechaFin">Fecha termino del rango a consultar</param>
        /// <returns>Lista con los periodos de trabajo del empleado</returns>
        public List<PeriodoTrabajoInfo> GetPeriodoTrabajo(Guid sessionID, Int32 idEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            ValidateSession(sessionID);
            // The result stays null when HandlException handles an error without rethrowing.
            List<PeriodoTrabajoInfo> periodoTrabajo = null;

            try
            {
                Connection = DataServices.OpenConnection();
                // Transaction is not started in this method, so the service runs with whatever
                // value the property already holds.
                PeriodoTrabajoService service = new PeriodoTrabajoService(sessionID, Connection, Transaction);
                periodoTrabajo = service.GetPeriodoTrabajo(idEmpleado, fechaIni, fechaFin);
            }
            catch (System.Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return periodoTrabajo;
        }

        /// <summary>
        /// Actualiza masivamente los horarios y/o jornadas de los periodos recibidos
        /// </summary>
        /// <param name="sessionID">Id de sesión requerida</param>
        /// <param name="periodos">Lista con los parámetros de Horario, Jornada y Periodo por actualizar</param>
        public void UpdatePeriodoTurnoHorario(Guid sessionID, List<PeriodoTrabajoInfo> periodos)
        {
            ValidateSession(sessionID);

            try
            {
                Connection = DataServices.OpenConnection();
                // The inner try rolls back before the outer handler reports the error. Without it,
                // a failed update would leave the transaction open when the connection closes.
                try {
                    Transaction = Connection.BeginTransaction();
                    PeriodoTrabajoService service = new PeriodoTrabajoService(sessionID, Connection, Transaction);
                    service.UpdatePeriodoTurnoHorario(periodos);
                    Transaction.Commit();
                }
                catch (System.Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (System.Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Obtiene la lista de periodos de trabajo por sucursal a la fecha indicada
        /// </summary>
        /// <param name="sessionID">Id de sesión requerida</param>
        /// <param name="idSucursal">Indica la sucursal a la que pertenecen los empleados</param>
        /// <param name="fecha">Fecha a consultar los periodos</param>
        /// <returns>Lista con los periodos de trabajo del empleado</returns>
        public DataTable GetPeriodoTrabajoFecha(Guid sessionID, Int32 idSucursal, DateTime fecha)
        {
            ValidateSession(sessionID);
            DataTable periodos = null;
            try
            {
                Connection = DataServices.OpenConnection();
                // This is a read-only query, so no transaction is started.
                PeriodoTrabajoService service = new PeriodoTrabajoService(sessionID, Connection);
                periodos = service.GetPeriodoTrabajoFecha(idSucursal, fecha);
            }
            catch (System.Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
            return periodos;
        }

        /// <summary>
        /// Genera los periodos de trabajo de los empleados recibidos a la fecha indicada
        /// </summary>
        /// <param name="sessionID">Id de sesión requerida</param>
        /// <param name="fecha">Fecha de los periodos por generar</param>
        /// <param name="empleados">Tabla con el empleado, turno y horario de cada periodo</param>
        public void UpdatePeriodoFecha(Guid sessionID, DateTime fecha, DataTable empleados)
        {
            ValidateSession(sessionID);
            
            try
            {
                Connection = DataServices.OpenConnection();
                // All employees are generated in one transaction, so a bad row, such as a
                // non-numeric ID, undoes every row already generated for that date.
                Transaction = Connection.BeginTransaction();
                PeriodoTrabajoService service = new PeriodoTrabajoService(sessionID, Connection, Transaction);
                foreach (DataRow empleado in empleados.Rows)
                {
                    // Every value goes through ToString and Convert.ToInt32, so a DBNull cell
                    // becomes an empty string and fails the conversion, which rolls back the whole
                    // batch.
                    service.Generar(fecha, Convert.ToInt32(empleado["idEmpleado"].ToString()), Convert.ToInt32(empleado["idTurnoTit"].ToString()),
                        Convert.ToInt32(empleado["idHorario"].ToString()), true, true, "PeriodoTrabajoMaintenance");
                }
                Transaction.Commit();
            }
            catch (System.Exception ex)
            {
                // If OpenConnection or BeginTransaction is what failed, Transaction may not hold a
                // live transaction here.
                Transaction.Rollback();
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }
}

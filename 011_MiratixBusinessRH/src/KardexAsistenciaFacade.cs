/*
 * Serves attendance kardex data: paged searches, an employee's kardex and incidents over a date
 * range, the kardex status list, printed kardex and transaction reports, and edits and deletion of
 * incidents. Each method validates the session, opens a connection through DataServices, creates a
 * KardexAsistenciaService on it and closes the connection in a finally block. The write methods
 * run the service call inside a transaction and roll it back on failure. The read methods return a
 * local that starts as null, zero or an empty byte array, and the caller gets that value if
 * HandlException handles a failure and returns. Connection and Transaction are instance properties
 * that every call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Search;

namespace Miratix.Business.RH
{
    /// <summary>
    /// Clase que implementa los Facades de KardexAsistenciaFacade
    /// </summary>
     public class KardexAsistenciaFacade:Facade
     {

        /// <summary>
        /// Obtiene el total de un KardexAsistencia.
        /// </summary>
        public int GetTotalRecords
         (Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            // Counts the records that match the conditions for the branch. A paged screen also
            // calls GetNumberOfPages and Search, and each call opens its own connection, so the
            // three results can describe different moments.
            this.ValidateSession(sessionID);
            // Stays 0 when a failure is handled, so a caller cannot tell an error from an empty
            // result by this value alone.
            int total = 0;
            try
            {
                this.Connection = DataServices.OpenConnection();
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                total = service.GetTotalRecords( idBranch, conditions);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return total;
        }

        /// <summary>
        /// Método para obtener el máximo número de paginas que puede dar la
        /// busqueda de un KardexAsistencia.
        /// </summary>
        public int GetNumberOfPages
         (Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            // Takes only the branch and conditions, so the pageSize a caller passes to Search is
            // not part of this result.
            this.ValidateSession(sessionID);
            int numberOfPages = 0;
            try
            {
                this.Connection = DataServices.OpenConnection();
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                numberOfPages = service.GetNumberOfPages(idBranch, conditions);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return numberOfPages;
        }

        /// <summary>
        /// Método de búsqueda de un KardexAsistencia.
        /// </summary>
        public DataTable Search
         (Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, Int32 page, Int32 pageSize)
        {
            // Filtering, sorting and paging all happen in the service; this method adds only the
            // session check and connection lifetime.
            this.ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                dataTable = service.Search(idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            // Null if HandlException handled a failure and returned.
            return dataTable;
        }

        /// <summary>
        /// Método para actualiza una inicidencia en el kardex de un empleado existente
        /// </summary>
       

        public void UpdateIncidenciaEmpleado(Guid sessionID, IncidenciaEmpleadoInfo incidencia)
        {
            // Applies one incident change to an employee's kardex inside its own transaction.
            this.ValidateSession(sessionID);            
            try
            {
                this.Connection = DataServices.OpenConnection();
                // The inner try keeps the rollback next to the transaction it belongs to; the
                // outer catch then sees the same exception, and the finally closes the connection.
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                    service.UpdateIncidenciaEmpleado(incidencia);
                    this.Transaction.Commit();
                }
                catch
                {
                    // Rolls back before the rethrow, so the transaction is ended before the outer
                    // catch and the finally run.
                    this.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
           
        }
        /// <summary>
        /// Método para borar un kardex de asistencia de un empleado existente
        /// </summary>
        public void DeleteIncidenciaEmpleado(Guid sessionID, int identity)
        {
            // Deletes by identity through the service's DeleteKardexAsistencia, inside a
            // transaction that is committed only if that call returns.
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                    service.DeleteKardexAsistencia(identity);
                    this.Transaction.Commit();
                }
                catch
                {
                    // Rolls back before the rethrow, so a failed delete leaves nothing committed
                    // on this transaction.
                    this.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }
        /// <summary>
        /// Imprimir Kardex Asistencia.
        /// </summary>
        /// <param name="idEmpleado">Identificador del Empleado</param>
        ///   <param name="idDepartamento">Identificador del Departamento</param>

        /// <param name="fechaIni">Fecha de inicio de búsqueda</param>
        /// <param name="fechaFin">Fecha final de búsqueda</param>
        /// <param name="activo">Activos</param>
        /// <returns>Byte[]</returns>
        public byte[] PrintKardexAsistencia(Guid sessionID, int idEmpleado, int idDepartamento, DateTime fechaIni, DateTime fechaFin, bool activo, string pie)
        {
            this.ValidateSession(sessionID);
            // Starts as an empty array, not null, so a handled failure returns zero bytes; callers
            // should check Length as well as null.
            byte[] value = new byte[0];
            try
            {
                this.Connection = DataServices.OpenConnection();
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                // The report is filtered by employee, department, date range and the activo flag,
                // and pie is passed to the service unchanged.
                value = service.PrintKardexAsistencia(idEmpleado, idDepartamento, fechaIni, fechaFin, activo, pie);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return value;
        }
        /// <summary>
        /// Takes the same parameters and gives the same empty-array result on a handled failure as
        /// PrintKardexAsistencia, but delegates to the service's PrintTransacciones.
        /// </summary>
        public byte[] PrintTransacciones(Guid sessionID, int idEmpleado, int idDepartamento, DateTime fechaIni, DateTime fechaFin, bool activo, string pie)
        {
            this.ValidateSession(sessionID);
            // Starts empty rather than null, matching PrintKardexAsistencia, so a handled failure
            // returns zero bytes.
            byte[] value = new byte[0];
            try
            {
                this.Connection = DataServices.OpenConnection();
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                value = service.PrintTransacciones(idEmpleado, idDepartamento, fechaIni, fechaFin, activo, pie);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return value;
        }
        /// <summary>
        /// Metodo para obtener un kardex del empleado existente.
        /// </summary>
        public List<KardexAsistenciaInfo> GetKardexAsistencia(Guid sessionID, int idEmpleado, DateTime fechaIni, DateTime fechaFin)
        {
            this.ValidateSession(sessionID);
            // Unlike the print methods, this starts as null, so a handled failure gives the caller
            // null rather than an empty list.
            List<KardexAsistenciaInfo> value = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                // Returns the service's list for one employee between fechaIni and fechaFin; this
                // method begins no transaction.
                value = service.GetKardexAsistencia(idEmpleado, fechaIni, fechaFin);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return value;
        }

        /// <summary>
        /// Método para actualiza una inicidencia en el kardex de un empleado existente
        /// </summary>
       

        public void UpdateKardexAsistencia(Guid sessionID, List<KardexAsistenciaInfo> incidencias)
        {
            // Sends the whole list to the service in one call on one transaction, so a throw for
            // any item rolls back all the work done on that transaction.
            this.ValidateSession(sessionID);            
            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();
                    KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                    service.UpdateKardexAsistencia(incidencias);
                    this.Transaction.Commit();
                }
                catch
                {
                    // Rolls back before the rethrow, so a partial list save is not committed.
                    this.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
           
        }
        /// <summary>
        /// Método para Obtener estatus del kardex de asistencia de la Base de Datos.
        /// </summary>
        public DataTable GetKardexEstatus(Guid sessionID)
        {
            // Takes no filter beyond the session and returns the service's status table.
            this.ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                // Begins no transaction, so the service gets whatever Transaction the instance
                // already holds.
                dataTable = service.GetKardexEstatus();
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dataTable;
        }
        /// <summary>
        /// Método para Obtener Incidencias de la Base de Datos.
        /// </summary>
        public DataTable GetIncidenciasFecha(Guid sessionID, int idSucursal, DateTime fecha)
        {
            this.ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                // Built with the two-argument constructor, so no Transaction is handed to the
                // service for this read by branch and date.
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection);
                dataTable = service.GetIncidenciasFecha(idSucursal,fecha);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            // Null if HandlException handled a failure and returned.
            return dataTable;
        }

        /// <summary>
        /// Método para Obtener Incidencias de la Base de Datos por empleado y fecha.
        /// </summary>
        public DataTable GetIncidenciasByEmpleado(Guid sessionID,int idEmpleado,  DateTime fechaIni, DateTime fechaFin)
        {
            this.ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                // Also uses the two-argument constructor, so this read runs without a Transaction.
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection);
                // Selects one employee's incidents between fechaIni and fechaFin.
                dataTable = service.GetIncidenciasByEmpleado( idEmpleado,  fechaIni,  fechaFin);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return dataTable;
        }

        /// <summary>
        /// Actualizar incidencias de empleados en una tabla
        /// </summary>               

        public void UpdateIncidenciasByEmpleado(Guid sessionID, DataTable incidencias)
        {
            // Writes the rows of a DataTable in one transaction. Unlike the other update methods
            // here, a single try covers opening the connection, beginning the transaction and the
            // service call.
            this.ValidateSession(sessionID);            
            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Transaction = this.Connection.BeginTransaction();
                KardexAsistenciaService service = new KardexAsistenciaService(sessionID, this.Connection, this.Transaction);
                service.UpdateIncidenciasByEmpleado(incidencias);
                // Commits only after the service has processed the whole table.
                this.Transaction.Commit();
            }
            catch (Exception ex)
            {
                // Rollback runs before HandlException, so the transaction is ended before the
                // failure is handled.
                this.Transaction.Rollback();
                this.HandlException(ex);
            }
            finally
            {
                // Closes the connection whether the commit or the rollback path ran.
                DataServices.CloseConnection(this.Connection);
            }
           
        }


    }
}

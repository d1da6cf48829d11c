/*
 * Gives session-checked access to Adam interface records and their incident details. Each method
 * validates the session, opens a connection through DataServices, works through an
 * InterfazAdamService, and closes the connection in a finally block. The search, count, page and
 * detail reads begin no transaction. Update saves the record, enqueues a job under the name
 * RH_INTERFAZ_ADAM, and writes the job's ID back to the record, all on one transaction before
 * committing. InterfazarIncidencias sends a list of details to the service inside a single
 * transaction. The Connection and Transaction in use are instance properties that every call
 * replaces.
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
    /// Clase que implementa los Facades de InterfazAdamFacade
    /// </summary>
     public class InterfazAdamFacade:Facade
     {

        /// <summary>
        /// Obtiene el total de un InterfazAdam.
        /// </summary>
        public int GetTotalRecords
         (Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            // This count, GetNumberOfPages and Search support paged lists, and each opens its own
            // connection, so their results may come from different moments.
            this.ValidateSession(sessionID);
            int total = 0;
            try
            {
                this.Connection = DataServices.OpenConnection();
                InterfazAdamService service = new InterfazAdamService(sessionID, this.Connection, this.Transaction);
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
        /// busqueda de un InterfazAdam.
        /// </summary>
        public int GetNumberOfPages
         (Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            this.ValidateSession(sessionID);
            int numberOfPages = 0;
            try
            {
                this.Connection = DataServices.OpenConnection();
                InterfazAdamService service = new InterfazAdamService(sessionID, this.Connection, this.Transaction);
                // Only the branch and conditions reach the service, so the page count does not
                // depend on any page size a caller later passes to Search.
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
        /// Método de búsqueda de un InterfazAdam.
        /// </summary>
        public DataTable Search
         (Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, Int32 page, Int32 pageSize)
        {
            this.ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                InterfazAdamService service = new InterfazAdamService(sessionID, this.Connection, this.Transaction);
                // Filtering, sorting and paging are left entirely to the service; this method adds
                // only the session check and connection handling.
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

            return dataTable;
        }

        /// <summary>
        /// Método para Obtener Empleados para Interfazar Adam de la Base de Datos.
        /// </summary>
        public DataTable GetEmpleadosInterfazar(Guid sessionID, DateTime fechaIni, DateTime fechaFin, int idDepartamento, int idEmpresaAdam, int idSucursal, int idEmpresa)
        {
            this.ValidateSession(sessionID);
            DataTable dataTable = null;
            try
            {
                this.Connection = DataServices.OpenConnection();
                // Built with the two-argument constructor, so no Transaction is handed to the
                // service for this employee query.
                InterfazAdamService service = new InterfazAdamService(sessionID, this.Connection);
                // Filters the employees by the date range, department, Adam company, branch and
                // company, passed in that order.
                dataTable = service.GetEmpleadosInterfazar( fechaIni, fechaFin, idDepartamento,idEmpresaAdam,  idSucursal, idEmpresa);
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
        /// Saves the record, schedules a job for it and stores the job ID on the record, using one
        /// transaction for both the InterfazAdamService and the JobService.
        /// </summary>
        public InterfazAdamInfo Update(Guid SessionID, InterfazAdamInfo info)
        {
            this.ValidateSession(SessionID);            
            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Transaction = this.Connection.BeginTransaction();
                InterfazAdamService service = new InterfazAdamService(SessionID, this.Connection, this.Transaction);
                // This first save supplies info.ID, which the job's Parameters and Reference below
                // are built from.
                info=service.update(info);
                Kernel.Queue.Job job = new Kernel.Queue.Job();
                Kernel.Queue.JobService jobService = new Kernel.Queue.JobService(SessionID, this.Connection, this.Transaction);
                job.ReferenceDate = DateTime.Now;
                // The job carries only the record ID as text; for example, ID 57 gives Parameters
                // "57".
                job.Parameters = info.ID.ToString();
                // The local time is formatted as twelve digits (year, month, day, hour, minute),
                // with the ID appended. For ID 57, that gives those twelve digits followed by
                // "57", so two saves of one record within the same minute produce equal
                // references.
                job.Reference = DateTime.Now.ToString("yyyyMMddHHmm") + info.ID;
                job.ScheduleDate = DateTimeOffset.Now;
                
                // EnqueueJob's return value replaces job, so that job.ID can be read on the next
                // line.
                job = jobService.EnqueueJob("RH_INTERFAZ_ADAM", job);
                info.IdJob = job.ID;
                // The second save stores IdJob. Its return value is discarded, so the method
                // returns the object from the first save with IdJob set on it.
                service.update(info);
                this.Transaction.Commit();
                
            }
            catch (Exception ex)
            {
                // Rolls back the work done on this transaction, including the record save and the
                // job enqueue, before the exception goes to HandlException.
                this.Transaction.Rollback();
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            // After a handled failure, info can still carry an ID and IdJob that the rollback
            // discarded.
            return info;
        }
        /// <summary>
        /// Busca una Interfaz Adam en la Base de Datos.
        /// </summary>
        /// <param name="IdInterfazAdam">Identificador del Interfaz Adam.</param>
        /// <returns>InterfazAdamInfo</returns>
        public InterfazAdamInfo GetDetail(Guid sessionID, int IdInterfazAdam)
        {
            // Returns from inside the try; the finally still closes the connection after the
            // result is computed.
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                InterfazAdamService service = new InterfazAdamService(sessionID, this.Connection, this.Transaction);
                return service.GetDetail(IdInterfazAdam);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
                // Returns null explicitly because the catch must yield a value once HandlException
                // returns.
                return null;
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }
        /// <summary>
        /// Applies each detail for the given Adam company in list order on one transaction, and
        /// commits only after every detail succeeds. An empty list commits with no service calls.
        /// </summary>
        public void InterfazarIncidencias(Guid sessionID, List<InterfazAdamDet> details, int idEmpresaAdam) 
        {
            this.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                 this.Transaction = this.Connection.BeginTransaction();
                foreach (InterfazAdamDet det in details)
                {
                    // A new service is created for each detail, and all of them share this
                    // connection and transaction.
                    InterfazAdamService service = new InterfazAdamService(sessionID, this.Connection, this.Transaction);
                    service.InterfazarIncidencias(idEmpresaAdam, det);
                }
                this.Transaction.Commit();
            }
            catch (Exception ex)
            {
               
                this.HandlException(ex);
                this.Transaction.Rollback();
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

     }
}

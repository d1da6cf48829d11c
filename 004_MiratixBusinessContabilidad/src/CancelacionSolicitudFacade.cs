/*
 * Entry points for cancellation requests. Each method opens a connection through DataServices and
 * passes it, with the facade's Transaction, to a new CancelacionSolicitudService. The connection
 * is closed in finally, and exceptions are handed to HandlException. No method here begins a
 * transaction. DownloadPeticionesPendientesAsync does not download anything itself; it queues a
 * task that later invokes DownloadPeticionesPendientes with the same session and company.
 */
using System;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using Miratix.Kernel.Search;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class CancelacionSolicitudFacade:Facade
    {
        /// <summary>
        /// This is the method the queued task calls. It does not call ValidateSession itself; the
        /// Async variant checks the session before queueing.
        /// </summary>
        public void DownloadPeticionesPendientes(Guid sessionID,int idCompany)
        {
            try
            {
                Connection = DataServices.OpenConnection();

                CancelacionSolicitudService svCancelacionSolicitud = new CancelacionSolicitudService(sessionID, Connection, Transaction);
                svCancelacionSolicitud.DownloadPeticionesPendientes(idCompany);
            }
            catch (Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }
        }
        public AsyncTaskInfo DownloadPeticionesPendientesAsync(Guid sessionID, int idCompany)
        {
            ValidateSession(sessionID);
            AsyncTaskInfo iInfo = null;

            try
            {
                AsyncTaskFacade iFacade = new AsyncTaskFacade();
                // The method name string and the array { sessionID, idCompany } are how the queue
                // knows what to call later. Both must stay in step with
                // DownloadPeticionesPendientes' name and parameters.
                iInfo = iFacade.QueueTask(sessionID, this, "DownloadPeticionesPendientes", new object[] { sessionID, idCompany });                
            }
            catch (Exception iEx) { HandlException(iEx); }

            // If QueueTask throws, iInfo is still null when control reaches this return.
            return iInfo;
        }

       /// <summary>
       /// Like the other methods, the session is validated here before the service is called.
       /// </summary>
       public void AceptarRechazarSolicitud(Guid sessionID, int idSucursal, bool aceptar, int idCancelacionSolicitud)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();

                CancelacionSolicitudService svSolicitud = new CancelacionSolicitudService(sessionID, Connection, Transaction);
                // The aceptar flag selects acceptance (true) or rejection (false) of the request
                // with that id, for the given branch.
                svSolicitud.AceptarRechazarSolicitud(idSucursal, aceptar, idCancelacionSolicitud);
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }
        }

        /// <summary>
        /// Counts requests matching the conditions for one branch. Returns 0 when the service call
        /// throws and control comes back out of the catch.
        /// </summary>
        public int GetTotalRecords(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int total = 0;
            try
            {
                Connection = DataServices.OpenConnection();
                CancelacionSolicitudService service = new CancelacionSolicitudService(sessionID, Connection, Transaction);
                total = service.GetTotalRecords(idBranch, conditions);
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }

            return total;
        }
        /// <summary>
        /// Número de páginas de la búsqueda de solicitudes de cancelación.
        /// </summary>
        public int GetNumberOfPages(Guid sessionID, int idBranch, SearchConditionCollection conditions)
        { 
            ValidateSession(sessionID);
            int totalPages = 0;
            try
            {
                Connection = DataServices.OpenConnection();

                CancelacionSolicitudService service = new CancelacionSolicitudService(sessionID, Connection, Transaction);
                // Paging is computed by the service. Use the same idBranch and conditions as
                // Search so page numbers line up with the rows returned.
                totalPages = service.GetNumberOfPages(idBranch,conditions);
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }

            return totalPages;
        }
        /// <summary>
        /// Returns one page of requests, with page and pageSize passed straight to the service.
        /// iTable stays null if the service call throws.
        /// </summary>
        public DataTable Search(Guid sessionID, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, 
            int page, int pageSize)
        {
            ValidateSession(sessionID);
            DataTable iTable = null;
            try
            {
                Connection = DataServices.OpenConnection();

                CancelacionSolicitudService iService = new CancelacionSolicitudService(sessionID, Connection, Transaction);
                iTable = iService.Search( idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }

            return iTable;
        }
    }
}

/*
 * Front door for comprobante queries and updates. Each method validates the session, opens a
 * connection and runs a new ComprobanteService on it, closing the connection in finally. The
 * comparison report is split in two: GetComparativoComprobanteFiscal stores a programming record
 * with status 1 and builds the report on a background task with its own connection, which later
 * stores status 2 and the file. GetProgramacionComparativo reads a stored programming record back
 * by id. The class implements IQueueable, but both queue methods throw, so it cannot run as a
 * queued job.
 */
using System;
using System.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using Miratix.Kernel.Queue;
using Miratix.Data;
using System.Threading.Tasks;

namespace Miratix.Business.Contabilidad
{
    public class ComprobanteFacade : Facade, IQueueable
    {
        /// <summary>
        /// Not runnable as a job; any attempt to execute it through the queue fails with
        /// NotSupportedException.
        /// </summary>
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The boolean flags and the date range go unchanged to the service. Keep them identical to
        /// the Search call so the count matches the rows.
        /// </summary>
        public int GetTotalRecords(Guid sessionID, string compania, DateTime fechaIni, DateTime fechaFin, bool tienePoliza, bool noTienePoliza, bool existeSiSatNoDorrivan, bool existeNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan, bool docEmitido, bool docRecibido, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            int iNumberOfRecords = 0;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteService iService = new ComprobanteService(sessionID, Connection, Transaction);
                iNumberOfRecords = iService.GetTotalRecords(compania, fechaIni, fechaFin, tienePoliza, noTienePoliza, existeSiSatNoDorrivan, existeNoSatSiDorrivan, cancSiSatNoDorrivan, cancNoSatSiDorrivan, docEmitido, docRecibido, idBranch, conditions);
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }

            return iNumberOfRecords;
        }
        /// <summary>
        /// Paged search with the same filters as GetTotalRecords, plus sort order, page and
        /// pageSize.
        /// </summary>
        public DataTable Search(Guid sessionID, string compania, DateTime fechaIni, DateTime fechaFin, bool tienePoliza, bool noTienePoliza, bool existeSiSatNoDorrivan, bool existeNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan, bool docEmitido, bool docRecibido, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder, int page, int pageSize)
        {
            ValidateSession(sessionID);
            DataTable iTable = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteService iService = new ComprobanteService(sessionID, Connection, Transaction);
                iTable = iService.Search(compania, fechaIni, fechaFin, tienePoliza, noTienePoliza, existeSiSatNoDorrivan, existeNoSatSiDorrivan, cancSiSatNoDorrivan, cancNoSatSiDorrivan, docEmitido, docRecibido, idBranch, conditions, sortOrder, page, pageSize);
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }

            return iTable;
        }
        /// <summary>
        /// Overload without page or pageSize; the service's matching overload decides how many rows
        /// come back.
        /// </summary>
        public DataTable Search(Guid sessionID, string compania, DateTime fechaIni, DateTime fechaFin, bool tienePoliza, bool noTienePoliza, bool existeSiSatNoDorrivan, bool existeNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan, bool docEmitido, bool docRecibido, int idBranch, SearchConditionCollection conditions, SortOrderCollection sortOrder)
        {
            ValidateSession(sessionID);
            DataTable iTable = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteService iService = new ComprobanteService(sessionID, Connection, Transaction);
                iTable = iService.Search(compania, fechaIni, fechaFin, tienePoliza, noTienePoliza, existeSiSatNoDorrivan, existeNoSatSiDorrivan, cancSiSatNoDorrivan, cancNoSatSiDorrivan, docEmitido, docRecibido, idBranch, conditions, sortOrder);
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }

            return iTable;
        }

        /// <summary>
        /// The only method here that opens its own transaction, so the service's update either
        /// commits in full or is rolled back.
        /// </summary>
        public void UpdateComprobante(Guid sessionID, bool cancelado, Kernel.Business.FileInfo fileInfo)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {        
                    Transaction = Connection.BeginTransaction();

                    ComprobanteService iService = new ComprobanteService(sessionID, Connection, Transaction);
                    iService.UpdateComprobante(cancelado, fileInfo);

                    Transaction.Commit();
                }
                catch (Exception iEx)
                {
                    // Rolls back before rethrowing, so no partial update is committed. The outer
                    // catch then sends the error to HandlException, and finally still closes the
                    // connection.
                    Transaction.Rollback();
                    throw iEx;
                }
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }
        }

        /// <summary>
        /// Returns at once with a record whose IdStatus is 1 and whose FileServer is empty. The
        /// report itself is built later on a background task.
        /// </summary>
        public ComparativoComprobantesSAT GetComparativoComprobanteFiscal(Guid sessionID, string compania, DateTime fechaIni, DateTime fechaFin, bool tienPoliza, bool noTienePoliza, bool existSiSatNoDorrivan, bool existNoSatSiDorrivan, bool cancSiSatNoDorrivan, bool cancNoSatSiDorrivan, bool docEmitido, bool docRecibido, int idBranch, SearchConditionCollection conditions)
        {
            ValidateSession(sessionID);
            ComparativoComprobantesSAT Comparativo = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteService service = new ComprobanteService(sessionID, Connection, Transaction);
                Comparativo = new ComparativoComprobantesSAT();
                Comparativo.Fecha = DateTime.Now;
                // Status 1 marks the request as pending; the background task changes it to 2 once
                // the file is ready.
                Comparativo.IdStatus = 1;
                Comparativo.FileServer = string.Empty;

                // The record is stored before the task starts. The task reuses this same object
                // when it saves the finished status.
                service.UpdateProgramacionComparativo(Comparativo);

                // The task is not awaited. It captures Comparativo and the filter arguments, so
                // the object returned to the caller is changed in place when the task finishes. An
                // exception inside the task is not seen by this method.
                Task t = Task.Run(() => {
                    int idProgramacion = Comparativo.IdProgramacion;
                    IDbConnection ConnectionAsync = null;
                    try
                    {
                        // A separate connection is needed because the outer finally closes
                        // Connection as soon as the task is scheduled. No transaction is used, so
                        // each service call stands on its own.
                        ConnectionAsync = DataServices.OpenConnection();
                        ComprobanteService Asyncservice = new ComprobanteService(sessionID, ConnectionAsync, null);
                        string strExcel = Asyncservice.GetComparativoComprobanteFiscal(compania, fechaIni, fechaFin, tienPoliza, noTienePoliza, existSiSatNoDorrivan, existNoSatSiDorrivan, cancSiSatNoDorrivan, cancNoSatSiDorrivan, docEmitido, docRecibido, idBranch, conditions);

                        // Marks the report done and records the string returned by the service as
                        // FileServer, then saves the record again.
                        Comparativo.IdStatus = 2;
                        Comparativo.FileServer = strExcel;
                        Asyncservice.UpdateProgramacionComparativo(Comparativo);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally { DataServices.CloseConnection(ConnectionAsync); }
                });


            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }
            // Comparativo is null only if an exception happened before it was created.
            return Comparativo;
        }

        /// <summary>
        /// Reads a stored programming record by id, for example to see whether IdStatus has moved
        /// from 1 to 2.
        /// </summary>
        public ComparativoComprobantesSAT GetProgramacionComparativo(Guid sessionID, int idProgramacion)
        {
            ValidateSession(sessionID);
            ComparativoComprobantesSAT Comparativo = null;

            try
            {
                Connection = DataServices.OpenConnection();

                ComprobanteService service = new ComprobanteService(sessionID, Connection, Transaction);
                Comparativo = service.GetProgramacionComparativo(idProgramacion);
            }
            catch (System.Exception iEx) { HandlException(iEx); }
            finally { DataServices.CloseConnection(Connection); }
            return Comparativo;
        }
        /// <summary>
        /// Like Execute, not supported for this facade.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }
    }
}

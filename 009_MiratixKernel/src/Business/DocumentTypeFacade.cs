/*
 * Gives callers session-checked entry points for document types: loading the list, resolving an
 * origin id, saving a workflow and reading a document's workflow history. Each method validates
 * the session, opens a connection into the inherited Connection field, builds a
 * DocumentTypeService on that connection and closes it in finally. Errors go to HandlException.
 * SaveWorkflow alone wraps the service call in a transaction, committing on success and rolling
 * back before the error is rethrown to the outer handler.
 */
using Miratix.Data;
using System;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.Business
{
    public class DocumentTypeFacade : CatalogFacade<DocumentTypeInfo, DocumentTypeService>
    {

        #region Constructors
        public DocumentTypeFacade() : base(new DocumentTypeService())
        {
        }
        #endregion


        public DataTable LoadList(Guid sessionID)
        {
            // Validation runs before any connection is opened, so a rejected session never touches
            // the database.
            this.ValidateSession(sessionID);

            DataTable itemsInfo = null;
            try
            {
                this.Connection = DataServices.OpenConnection();

                DocumentTypeService service = new DocumentTypeService(sessionID, this.Connection);
                itemsInfo = service.LoadList();
            }
            catch (Exception ex)
            {
                // If HandlException returns without throwing, itemsInfo is still null and the
                // method returns null.
                this.HandlException(ex);
            }
            finally
            {
                // Runs on success and on failure, so the connection opened above is closed either
                // way.
                DataServices.CloseConnection(this.Connection);
            }
            return itemsInfo;
        }

        public int OrigenId(Guid sessionID, string codigoTipo, string tagOrigen)
        {
            this.ValidateSession(sessionID);

            // Stays 0 when the lookup fails and HandlException does not throw, so callers get 0
            // rather than an id.
            int idOrigen = 0;
            try
            {
                this.Connection = DataServices.OpenConnection();

                DocumentTypeService service = new DocumentTypeService(sessionID, this.Connection);
                idOrigen = service.OrigenId(codigoTipo, tagOrigen);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return idOrigen;
        }



        public void SaveWorkflow(Guid sessionID, int idTipoDocumento, List<WorkflowStep> workflow)
        {
            this.ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    // The transaction is begun on the connection just opened and handed to the
                    // service, so every write in SaveWorkflow shares it.
                    this.Transaction = Miratix.Data.DataServices.BeginTransaction(this.Connection);

                    DocumentTypeService service = new DocumentTypeService(sessionID, this.Connection, this.Transaction);
                    service.SaveWorkflow(idTipoDocumento, workflow);

                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolling back before rethrowing undoes any partial workflow writes; the outer
                    // catch then passes the error to HandlException, and finally still closes the
                    // connection.
                    this.Transaction.Rollback();
                    throw ex;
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

        public List<WorkflowHistory> LoadWorkflowHistory(Guid sessionID, string idDocumento)
        {
            this.ValidateSession(sessionID);

            List<WorkflowHistory> wkfHistory = null;
            try
            {
                this.Connection = DataServices.OpenConnection();

                DocumentTypeService service = new DocumentTypeService(sessionID, this.Connection);
                wkfHistory = service.LoadWorkflowHistory(idDocumento);
            }
            catch (Exception ex)
            {
                this.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return wkfHistory;
        }

    }
}

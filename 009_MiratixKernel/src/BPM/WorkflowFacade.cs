/*
 * Provides entry points that check the session, open a connection, delegate to WorkflowService for
 * one document version's workflow and close the connection in every path. Saving runs inside a
 * transaction. It is committed only after WorkflowService.SaveWorkflow returns, and on any
 * exception it is rolled back and the exception is rethrown to the outer HandlException handler.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel.Business;

namespace Miratix.Kernel.BPM
{
   public class WorkflowFacade : Facade
   {
      public List<WorkflowStep> LoadWorkflow(Guid sessionID, int idDocumento, int version)
      {
         ValidateSession(sessionID);
         List<WorkflowStep> workflow = null;

         try
         {
            Connection = DataServices.OpenConnection();
            WorkflowService service = new WorkflowService(sessionID, Connection);
            workflow = service.LoadWorkflow(idDocumento, version);
         }
         catch (Exception ex)
         {
            HandlException(ex);
         }
         finally
         {
            DataServices.CloseConnection(Connection);
         }

         // Null if an exception was handed to HandlException and HandlException returned.
         return workflow;
      }

      public void SaveWorkflow(Guid sessionID, int idDocumento, int version, List<WorkflowStep> workflow)
      {
         ValidateSession(sessionID);

         try
         {
            Connection = DataServices.OpenConnection();
            try
            {
               // The transaction is begun on the same connection and passed to the service, so
               // every option, step and shape write joins it.
               Transaction = DataServices.BeginTransaction(Connection);
               WorkflowService service = new WorkflowService(sessionID, Connection, Transaction);
               service.SaveWorkflow(idDocumento, version, workflow);
               Transaction.Commit();
            }
            catch (Exception ex)
            {
               // Undoes the deletes and writes already made, so a save that fails partway keeps
               // none of them.
               Transaction.Rollback();
               throw ex;
            }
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
   }
}

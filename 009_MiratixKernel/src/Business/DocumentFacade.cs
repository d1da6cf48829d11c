/*
 * Generic facade that runs each document operation through a shared service inside a validated
 * session. Apart from Create, every method opens a connection into the inherited Connection member
 * and copies it and the SessionID onto the service, makes one service call, and closes the
 * connection in finally. Writing operations also begin a transaction, commit it, and then call the
 * service's optional custom hooks with the still-open connection. Inner failures roll back and are
 * rethrown to the outer catch, which passes them to HandlException; if that returns, the method
 * returns its default value.
 */
using System;
using Miratix.Kernel.Custom;
using Miratix.Kernel.Search;
using Miratix.Data;
using System.Data;

namespace Miratix.Kernel.Business
{
	public class DocumentFacade<TDocument,TDetail,TService> : Facade
        where TDetail : DocumentDetail
		where TDocument : DocumentInfo<TDetail>
        where TService : DocumentService<TDocument,TDetail>
	{
        /// <summary>
        /// Shared by every call: each operation overwrites its SessionID, Connection and
        /// Transaction, so a value set by one call stays on the service until a later call replaces
        /// it.
        /// </summary>
        protected TService Service;
        public DocumentFacade(TService service)
        {
            Service = service;
        }

		/// <summary>
		/// Builds a new document without opening a connection; only SessionID is set, so the
		/// service's Connection and Transaction keep whatever an earlier call left. Returns null if
		/// the service throws and HandlException returns.
		/// </summary>
		public virtual TDocument Create(Guid sessionID)
		{
			ValidateSession(sessionID);

			TDocument docInfo = null;

			try
			{
				Service.SessionID = sessionID;

				docInfo = Service.Create();
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}

			return docInfo;
		}

		/// <summary>
		/// Same flow as the parameterless Create, but the service builds the document from the
		/// given JSON string.
		/// </summary>
		public virtual TDocument Create(Guid sessionID, string json)
		{
			ValidateSession(sessionID);

			TDocument docInfo = null;

			try
			{
				Service.SessionID = sessionID;

				docInfo = Service.Create(json);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}

			return docInfo;
		}

		/// <summary>
		/// Saves the document in one transaction and returns the service's result, or null if the
		/// save fails and HandlException returns.
		/// </summary>
		public virtual TDocument Update(Guid sessionID, TDocument docInfo)
		{
			ValidateSession(sessionID);

			TDocument ret = null;

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = DataServices.BeginTransaction(Connection);

					Service.SessionID = sessionID;
					Service.Connection = Connection;
					Service.Transaction = Transaction;

					ret = Service.Update(docInfo);

					DataServices.CommitTransaction(Transaction);

                    // The Updated hook runs only after the commit, so its own work is not part of
                    // the saved transaction; it gets the open connection but no transaction.
                    ICustomDocumentActions<TDocument,TDetail> postSave=Service.GetCustomActions();
                    if (postSave!=null) postSave.Updated(sessionID,Connection,ret,Service);
				}
				catch (Exception ex)
				{
					// Rolling back and rethrowing sends the error on to the outer catch, while
					// finally still closes the connection.
					DataServices.RollbackTransaction(Transaction);
					throw ex;
				}
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return ret;
		}

		/// <summary>
		/// Reads with a connection but no transaction; Service.Transaction is not assigned here, so
		/// it keeps whatever an earlier write set.
		/// </summary>
		public virtual TDocument Clone(Guid sessionID, string originalID)
		{
			ValidateSession(sessionID);

			TDocument docInfo = null;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				docInfo = Service.Clone(originalID);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return docInfo;
		}

		public virtual TDocument GetDetail(Guid sessionID, string documentID)
		{
			ValidateSession(sessionID);

			// Create runs first, which validates the session a second time; if GetDetail then
			// throws and HandlException returns, the caller receives this blank new document
			// instead of null.
			TDocument docInfo = Create(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				docInfo = Service.GetDetail(documentID);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return docInfo;
		}

		/// <summary>
		/// Deletes within a transaction; after the commit the Deleted hook receives the document ID
		/// rather than a document object.
		/// </summary>
		public virtual void Delete(Guid sessionID, string documentID)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = DataServices.BeginTransaction(Connection);

					Service.SessionID = sessionID;
					Service.Connection = Connection;
					Service.Transaction = Transaction;

					Service.Delete(documentID);

					DataServices.CommitTransaction(Transaction);

                    ICustomDocumentActions<TDocument,TDetail> postSave=Service.GetCustomActions();
                    if (postSave!=null) postSave.Deleted(sessionID,Connection,documentID,Service);

				}
				catch (Exception ex)
				{
					DataServices.RollbackTransaction(Transaction);
					throw ex;
				}
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
		}

		/// <summary>
		/// Returns false both when the document is absent and when the check fails and
		/// HandlException returns, so callers cannot tell the two apart.
		/// </summary>
		public virtual bool Exists(Guid sessionID, string documentID)
		{
			ValidateSession(sessionID);

			bool exists = false;

			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				exists = Service.Exists(documentID);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return exists;
		}

		/// <summary>
		/// Runs the export in a transaction like the other writes, but no custom hook is called
		/// afterwards.
		/// </summary>
		public virtual void Export(Guid sessionID, string documentID)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = DataServices.BeginTransaction(Connection);

					Service.SessionID = sessionID;
					Service.Connection = Connection;
					Service.Transaction = Transaction;

					Service.Export(documentID);

					DataServices.CommitTransaction(Transaction);
				}
				catch (Exception ex)
				{
					DataServices.RollbackTransaction(Transaction);
					throw ex;
				}
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
		}

		public virtual void NextStep<TData>(Guid sessionID, string documentID, int idWorkflowStep, TData data)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = DataServices.BeginTransaction(Connection);

					Service.SessionID = sessionID;
					Service.Connection = Connection;
					Service.Transaction = Transaction;
					
					// The caller's data is wrapped under the STEP_ARGS key; the same dictionary
					// instance goes to the service and then to the workflow hook, so any entries
					// the service adds reach the hook.
					var actionData = new System.Collections.Generic.Dictionary<string, object>();
					actionData.Add("STEP_ARGS",data);

					Service.NextStep(documentID,idWorkflowStep,actionData);

					DataServices.CommitTransaction(Transaction);
                    // The workflow hook runs only after the commit, matching the document hooks in
                    // Update and Delete.
                    ICustomWorkflowProccess<TDocument,TDetail> customStep=Service.GetCustomWorkflowClass();
                    if (customStep!=null) {customStep.NextStepApplied(sessionID,Connection,Service,documentID,idWorkflowStep,actionData);}
				}
				catch (Exception ex)
				{
					DataServices.RollbackTransaction(Transaction);
					throw ex;
				}
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
		}

		/// <summary>
		/// Unlike NextStep, takes no step ID or data; the hook afterwards receives only the
		/// session, connection, service and document ID.
		/// </summary>
		public virtual void PreviousStep(Guid sessionID, string documentID)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = DataServices.BeginTransaction(Connection);

					Service.SessionID = sessionID;
					Service.Connection = Connection;
					Service.Transaction = Transaction;

					Service.PreviousStep(documentID);

					DataServices.CommitTransaction(Transaction);
                    ICustomWorkflowProccess<TDocument,TDetail> customStep=Service.GetCustomWorkflowClass();
                    if (customStep!=null) {customStep.PreviousStepApplied(sessionID,Connection,Service,documentID);}
				}
				catch (Exception ex)
				{
					DataServices.RollbackTransaction(Transaction);
					throw ex;
				}
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}
		}


		/// <summary>
		/// Retrieve the document type and its characteristics
		/// </summary>
		/// <param name="sessionID"></param>
		/// <returns></returns>
		public DocumentTypeInfo GetDocumentType(Guid sessionID)
		{
			ValidateSession(sessionID);

			DocumentTypeInfo structure = null;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				structure = Service.GetDocumentType();
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return structure;
		}

		public DataTable GetSearchStructure(Guid sessionID)
		{
			ValidateSession(sessionID);

			DataTable table = null;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				// Calling through ISearchableService selects that interface's implementation,
				// which matters if TService implements it explicitly; GetFilterGroups and
				// GetSearchStructureJSON call Service directly instead.
				ISearchableService searchable = Service;
				table = searchable.GetSearchStructure();
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return table;
		}

		public string GetSearchStructureJSON(Guid sessionID)
		{
			ValidateSession(sessionID);

			// Starts as an empty string rather than null, so a handled failure returns an empty
			// string.
			string structure = string.Empty;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				structure = Service.GetSearchStructureJSON();
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return structure;
		}

		/// <summary>
		/// Returns 0 on a handled failure, which callers cannot tell apart from a search that finds
		/// nothing.
		/// </summary>
		public int GetNumberOfPages(Guid sessionID, int idBranch, SearchConditionCollection conditions)
		{
			ValidateSession(sessionID);

			int nPages  = 0;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				ISearchableService searchable = Service;
				nPages = searchable.GetNumberOfPages(idBranch, conditions);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return nPages;
		}

		/// <summary>
		/// Like GetNumberOfPages, yields 0 both for no matches and for a handled failure.
		/// </summary>
		public int GetTotalRecords(Guid sessionID, int idBranch, SearchConditionCollection conditions)
		{
			ValidateSession(sessionID);

			int records  = 0;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				ISearchableService searchable = Service;
				records = searchable.GetTotalRecords(idBranch, conditions);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return records;
		}

		public DataTable GetFilterGroups(Guid sessionID, int idBranch, SearchConditionCollection conditions)
		{
			ValidateSession(sessionID);

			DataTable table = null;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				table = Service.GetFilterGroups(idBranch, conditions);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return table;
		}

		/// <summary>
		/// Paged overload; page and pageSize reach the service unchanged, with no range check here.
		/// </summary>
		public DataTable Search(Guid sessionID, int idBranch, SearchConditionCollection conditions,SortOrderCollection sortOrder,int page,int pageSize)
		{
			ValidateSession(sessionID);

			DataTable table = null;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				ISearchableService searchable = Service;
				table = searchable.Search(idBranch, conditions,sortOrder,page,pageSize);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return table;
		}
		/// <summary>
		/// Unpaged overload: the service receives only the branch, conditions and sort order.
		/// </summary>
		public DataTable Search(Guid sessionID, int idBranch, SearchConditionCollection conditions,SortOrderCollection sortOrder)
		{
			ValidateSession(sessionID);

			DataTable table = null;
			
			try
			{
				Connection = DataServices.OpenConnection();

				Service.SessionID = sessionID;
				Service.Connection = Connection;

				ISearchableService searchable = Service;
				table = searchable.Search(idBranch, conditions,sortOrder);
			}
			catch (Exception exc)
			{
				HandlException(exc);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return table;
		}


		
	}
}

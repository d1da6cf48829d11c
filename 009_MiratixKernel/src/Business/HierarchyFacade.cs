/*
 * Wraps HierarchyService calls for callers that identify themselves by session. Each method
 * validates the session, opens a connection through DataServices, points the Service at the
 * session, connection and transaction, calls the matching service method, and closes the
 * connection in finally. Methods that change data start a transaction, commit it on success, and
 * roll it back before rethrowing. Every failure goes to HandlException, and the Connection and
 * Transaction members are reassigned on each call.
 */
using System;
using System.Collections.Generic;

namespace Miratix.Kernel.Business
{
	public abstract class HierarchyFacade<TNode, TService> : CatalogFacade<TNode, TService>
        where TNode : HierarchyInfo<TNode>
        where TService : HierarchyService<TNode>
	{
		public HierarchyFacade(TService svc)
			: base(svc)
		{

		}

		/// <summary>
		/// This is a read-only call, so no transaction is started. The result is null if
		/// HandlException returns without throwing.
		/// </summary>
		public virtual List<TNode> LoadChildren(Guid sessionID, int idCompany, int idParent)
		{
			ValidateSession(sessionID);
			List<TNode> list = null;

			try
			{
                Connection = Data.DataServices.OpenConnection();
				Service.SessionID = sessionID;
				Service.Connection = Connection;
				list = Service.LoadChildren(idCompany, idParent);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
                Data.DataServices.CloseConnection(Connection);
			}

			return list;
		}

		public virtual void MoveNode(Guid sessionID, int idNode, int idTargetParent, int order)
		{
			ValidateSession(sessionID);
			try
			{
                Connection = Data.DataServices.OpenConnection();
				try
				{
					Transaction = Connection.BeginTransaction();
					Service.SessionID = sessionID;
					Service.Connection = Connection;
					Service.Transaction = Transaction;
					Service.MoveNode(idNode, idTargetParent, order);
					Transaction.Commit();
				}
				catch (Exception ex)
				{
					// The rollback happens before the rethrow, so the outer catch passes the
					// original error to HandlException after the database work has been undone.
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
                Data.DataServices.CloseConnection(Connection);
			}
		}

		public virtual TNode Create(Guid sessionID, int idParent, int idCompany)
		{
			ValidateSession(sessionID);
			// A default node is created before the connection opens. It is what the method returns
			// if the service call fails and HandlException does not throw.
			TNode info = Service.Create();
			try
			{
                Connection = Data.DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction(); 
                    Service.SessionID = sessionID;
                    Service.Connection = Connection;
                    Service.Transaction = Transaction;
                    info = Service.Create(idParent, idCompany);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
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
                Data.DataServices.CloseConnection(Connection);
			}

			return info;
		}

		public List<TNode> LoadHierarchy(Guid sessionID, int idCompany, int idPadre)
		{
			ValidateSession(sessionID);
			List<TNode> list = null;

			try
			{
                Connection = Data.DataServices.OpenConnection();
				Service.SessionID = sessionID;
				Service.Connection = Connection;
				list = Service.LoadHierarchy(idCompany, idPadre);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
                Data.DataServices.CloseConnection(Connection);
			}

			return list;
		}

		/// <summary>
		/// Deleting the removed nodes and saving the remaining tree share one transaction, so
		/// either all of those changes commit or none do.
		/// </summary>
		public List<TNode> SaveHierarchy(Guid sessionID, List<TNode> nodes, List<TNode> deletedNodes)
		{
			ValidateSession(sessionID);
			List<TNode> list = null;

			try
			{
                Connection = Data.DataServices.OpenConnection();
				try
				{
                   
                    Transaction = Connection.BeginTransaction();
					Service.SessionID = sessionID;
					Service.Connection = Connection;
					Service.Transaction = Transaction;
					list = Service.SaveHierarchy(nodes, deletedNodes);
					Transaction.Commit();
				}
				catch (Exception ex)
				{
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
				Miratix.Data.DataServices.CloseConnection(Connection);
			}

			return list;
		}
	}
}

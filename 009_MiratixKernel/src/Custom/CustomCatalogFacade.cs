/*
 * Exposes loading and saving of per-company catalog options. Each call validates the session,
 * opens a connection, delegates to CustomCatalogService and closes the connection in finally.
 * Errors are passed to HandlException. Update runs all writes inside one transaction and rolls it
 * back on failure, so no option list is saved partly.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;

namespace Miratix.Kernel.Custom
{
	public class CustomCatalogFacade : Facade
	{
		public List<CatalogOptions> Load(Guid sessionID, int idEmpresa)
		{
			List<CatalogOptions> list = null;
			// Runs before the try, so a session error reaches the caller without going through
			// HandlException.
			this.ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				// A read needs no transaction, so null is passed.
				CustomCatalogService service = new CustomCatalogService(sessionID, this.Connection, null);
				list = service.Load(idEmpresa);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			return list;
		}

		public void Update(Guid sessionID, int idEmpresa, List<CatalogOptions> configuration)
		{
			this.ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = DataServices.BeginTransaction(Connection);
					CustomCatalogService service = new CustomCatalogService(sessionID, this.Connection, this.Transaction);
					service.Update(idEmpresa, configuration);
					Transaction.Commit();
				}
				catch (Exception ex)
				{
					// Rolls back every option written so far before rethrowing to the outer
					// handler.
					this.Transaction.Rollback();
					throw ex;
				}
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}
		}
	}
}

/*
 * Follows the same pattern as CelulaFacade, for frequencies. AreaFromFile passes a FrecuenciaArea
 * to the service inside a transaction, and GetAreaKml returns a FileLink for one IdFrecuencia.
 * Each call validates the session first and closes the connection in finally. The service in
 * AreaFromFile is built with the same Transaction, which is what lets Rollback undo its work. The
 * inner catch rolls back and rethrows, so the outer catch passes the error to HandlException.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Security;

namespace Miratix.Business.Distribucion
{
	public class FrecuenciaFacade : CatalogFacade<FrecuenciaInfo, FrecuenciaService>
	{
		#region Constructors

		public FrecuenciaFacade() : base(new FrecuenciaService()) { }

		#endregion

		public void AreaFromFile(Guid sessionID, FrecuenciaArea info)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();

					FrecuenciaService service = new FrecuenciaService(sessionID, Connection, Transaction);
					service.AreaFromFile(info);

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
				DataServices.CloseConnection(Connection);
			}
		}

		public FileLink GetAreaKml(Guid sessionID, int IdFrecuencia)
		{
			ValidateSession(sessionID);

			FileLink info = null;
			try
			{
				Connection = DataServices.OpenConnection();

				FrecuenciaService service = new FrecuenciaService(sessionID, Connection);
				info = service.GetAreaKml(IdFrecuencia);
				
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			// Null when the lookup failed and HandlException returned.
			return info;
		}

	}
}

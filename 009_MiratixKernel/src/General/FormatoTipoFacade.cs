/*
 * Exposes format-type operations behind a session check, opening one connection per call and
 * passing the work to a FormatoTipoService bound to it. SaveFormato is the only method that begins
 * a transaction, and the service runs both the file save and the format update inside it, so the
 * two commit or roll back together. The delete and the reads run on the connection without a
 * transaction, and every method closes the connection in finally. Errors go to the inherited
 * HandlException, so the reads return null when it returns normally.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Kernel.General
{
	public class FormatoTipoFacade : CatalogFacade<FormatoTipoInfo, FormatoTipoService>
	{
		public FormatoTipoFacade()
			: base(new FormatoTipoService())
		{ }

		public void SaveFormato(Guid sessionID, int idFormatoTipo, string Nombre, FileInfo FormatoFile)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				try
				{
					Transaction = Connection.BeginTransaction();
					Service = new FormatoTipoService(sessionID, Connection, Transaction);

					Service.SaveFormato(idFormatoTipo, Nombre, FormatoFile);

					Transaction.Commit();
				}
				catch (Exception)
				{
					// Undoes both the stored file and the format update before the rethrow passes
					// the error to the outer catch.
					Transaction.Rollback();
					throw;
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

		public void DeleteFormato(Guid sessionID, int idFormatoTipo, int idFormato)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				// Built without a transaction, so FormatosDEL runs on the connection alone.
				Service = new FormatoTipoService(sessionID, Connection);
				Service.DeleteFormato(idFormatoTipo, idFormato);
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

		public List<FormatoItem> LoadFormatos(Guid sessionID, int IdFormatoTipo, int idEmpresa)
		{
			ValidateSession(sessionID);
			List<FormatoItem> lst = null;
			try
			{
				Connection = DataServices.OpenConnection();

				// Uses a local service instead of replacing the shared Service property; the
				// connection is still the facade's.
				FormatoTipoService service = new FormatoTipoService(sessionID, Connection);
				lst = service.LoadFormatos(IdFormatoTipo, idEmpresa);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return lst;
		}

		/// <summary>
		/// The code is resolved to a type id inside the service, on the same connection.
		/// </summary>
		public List<FormatoItem> LoadFormatos(Guid sessionID, string codigoTipoFormato, int idEmpresa)
		{
			ValidateSession(sessionID);
			List<FormatoItem> lst = null;
			try
			{
				Connection = DataServices.OpenConnection();

				FormatoTipoService service = new FormatoTipoService(sessionID, Connection);
				lst = service.LoadFormatos(codigoTipoFormato, idEmpresa);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return lst;
		}

		public DataTable LoadList(Guid sessionID)
		{
			ValidateSession(sessionID);
			DataTable table = null;
			try
			{
				Connection = DataServices.OpenConnection();

				Service = new FormatoTipoService(sessionID, Connection);
				table = Service.LoadList();
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return table;
		}

		public DataTable LoadSpooler(Guid sessionID, int IdFormatoTipo, DateTime FechaIni, DateTime FechaFin)
		{
			ValidateSession(sessionID);
			DataTable table = null;
			try
			{
				Connection = DataServices.OpenConnection();

				Service = new FormatoTipoService(sessionID, Connection);
				// The service also sends the signed-in session user with the type and date range.
				table = Service.LoadSpooler(IdFormatoTipo, FechaIni, FechaFin);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return table;
		}
	}
}

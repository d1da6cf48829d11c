/*
 * Adds client calls over ClienteService to the inherited catalog operations:
 * CancelarFacturasRechazadas, generation and listing of CFDI print batches (LoteImpresionCfdiItem)
 * and their files, an invoice table for a date range, and a client's route table. Every public
 * method follows the same path. It validates the session, opens a connection into the inherited
 * Connection property, delegates to a ClienteService built on that connection without a
 * transaction, and closes the connection in finally. Any exception goes to HandlException. If
 * HandlException returns, each result keeps its starting value: null for the lists and an empty
 * DataTable for the two table queries.
 */
using System;
using System.Collections.Generic;
using Miratix.Data;
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Security;
using System.Data;

namespace Miratix.Business.Distribucion
{
	public class ClienteFacade : CatalogFacade<ClienteInfo, ClienteService>
	{
		#region Constructors

		public ClienteFacade() : base(new ClienteService()) { }

		#endregion

		/// <summary>
		/// No transaction is opened here, so the service call runs on the bare connection.
		/// </summary>
		public void CancelarFacturasRechazadas(Guid sessionID, DateTime fecha, int idSucursal)
		{
			ValidateSession(sessionID);
			
			try
			{
				Connection = DataServices.OpenConnection();

				ClienteService service = new ClienteService(sessionID, Connection);
				service.CancelarFacturasRechazadas(fecha, idSucursal);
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

		/// <summary>
		/// Passes the date, idSucursal, rfc and condiconesPago straight through. Nothing is
		/// returned, so callers see a failure only through HandlException.
		/// </summary>
		public void GenerarImpresionLoteCFDI(Guid sessionID, DateTimeOffset fechaComprobantes, int idSucursal, string rfc, string condiconesPago)
		{
			ValidateSession(sessionID);

			try
			{
				Connection = DataServices.OpenConnection();

				ClienteService service = new ClienteService(sessionID, Connection);
				service.GenerarImpresionLoteCFDI(fechaComprobantes, idSucursal, rfc, condiconesPago);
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

		public List<LoteImpresionCfdiItem> LoadLotesImpresionCFDI(Guid sessionID, int idSucursal, DateTimeOffset fechaLotes)
		{
			ValidateSession(sessionID);
			
			List<LoteImpresionCfdiItem> lista = null;
			try
			{
				Connection = DataServices.OpenConnection();

				ClienteService service = new ClienteService(sessionID, Connection);
				lista = service.LoadLotesImpresionCFDI(idSucursal, fechaLotes);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return lista;
		}

		/// <summary>
		/// Single-batch overload. The overload below takes several batch ids and forwards them to
		/// the service's list overload.
		/// </summary>
		public List<string> GetArchivosLoteImpresion(Guid sessionID, int idLote)
		{
			ValidateSession(sessionID);
			
			List<string> lista = null;
			try
			{
				Connection = DataServices.OpenConnection();

				ClienteService service = new ClienteService(sessionID, Connection);
				lista = service.GetArchivosLoteImpresion(idLote);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return lista;
		}

		/// <summary>
		/// The lotes list is not checked here, so an empty or null list goes straight to the
		/// service.
		/// </summary>
		public List<string> GetArchivosLoteImpresion(Guid sessionID, List<int> lotes)
		{
			ValidateSession(sessionID);
			
			List<string> lista = null;
			try
			{
				Connection = DataServices.OpenConnection();

				ClienteService service = new ClienteService(sessionID, Connection);
				lista = service.GetArchivosLoteImpresion(lotes);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return lista;
		}

		/// <summary>
		/// Starts with an empty table, so a handled failure returns zero rows instead of null.
		/// </summary>
		public DataTable GetFacturasPeriodo(Guid sessionID, int idSucursal, DateTime fechaIni, DateTime fechaFin)
		{
			ValidateSession(sessionID);
			
			DataTable tabla = new DataTable();
			try
			{
				Connection = DataServices.OpenConnection();

				ClienteService service = new ClienteService(sessionID, Connection);
				tabla = service.GetFacturasPeriodo(idSucursal, fechaIni, fechaFin);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return tabla;
		}

		public DataTable GetClientesRutas(Guid sessionID, int idCliente)
		{
			ValidateSession(sessionID);

			DataTable tabla = new DataTable();
			try
			{
				Connection = DataServices.OpenConnection();

				ClienteService service = new ClienteService(sessionID, Connection);
				tabla = service.GetClientesRutas(idCliente);
			}
			catch (Exception ex)
			{
				HandlException(ex);
			}
			finally
			{
				DataServices.CloseConnection(Connection);
			}

			return tabla;
		}
	}
}

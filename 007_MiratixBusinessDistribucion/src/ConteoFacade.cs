/*
 * Exposes conteo operations behind session checks: each of its methods validates the session,
 * opens a connection through DataServices, builds a ConteoService on it, delegates the work and
 * closes the connection in a finally block. Reads run without starting a transaction.
 * CerrarConteo, CancelarCierre, EnqueueConteo and Procesar begin one, commit after the service
 * calls and roll back on error. Connection and Transaction are members of the facade and are
 * reassigned by each call. Errors go to HandlException instead of propagating directly.
 */
using System;
using System.Collections.Generic;

using Miratix.Kernel.Business;
using Miratix.Data;


namespace Miratix.Business.Distribucion
{
	public class ConteoFacade : DocumentFacade<ConteoInfo, ConteoDetail, ConteoService>
	{
		public ConteoFacade() : base(new ConteoService())
		{
		}

		public List<ConteoDocumento> LoadDocumentosConteo(Guid sessionID, int idRutaReparto, DateTime fecha, int idEmpresa)
		{
			ValidateSession(sessionID);
			// Stays null when the service call fails and HandlException returns, so callers can
			// receive a null list.
			List<ConteoDocumento> lstDocumentos = null;

			try
			{
				this.Connection = DataServices.OpenConnection();
				ConteoService svcConteo = new ConteoService(sessionID, this.Connection);

				lstDocumentos = svcConteo.LoadDocumentosConteo(idRutaReparto, fecha, idEmpresa);
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			return lstDocumentos;
		}

		public List<ConteoDetail> ToConteoDetail(Guid sessionID, List<ConteoDocumento> conteosDocumentos)
		{
			ValidateSession(sessionID);
			// Starts as an empty list, which is what callers receive if the conversion throws and
			// HandlException returns.
			List<ConteoDetail> lstDetails = new List<ConteoDetail>();

			try
			{
				this.Connection = DataServices.OpenConnection();
				ConteoService svcConteo = new ConteoService(sessionID, this.Connection);

				lstDetails = svcConteo.ToConteoDetail(conteosDocumentos);
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			return lstDetails;
		}

		public void CerrarConteo(Guid sessionID, DateTime fecha, int idSucursal)
		{
			ValidateSession(sessionID);

			try
			{
				this.Connection = DataServices.OpenConnection();

				try
				{
					this.Transaction = this.Connection.BeginTransaction();
					ConteoService service = new ConteoService(sessionID, this.Connection, this.Transaction);

					// Validation runs inside the same transaction ahead of the close, so a
					// rejected date and branch roll back before any closing work is committed.
					service.ValidarCierreConteo(fecha, idSucursal);
					service.CerrarConteo(fecha, idSucursal);
					this.Transaction.Commit();
				}
				catch(Exception e)
				{
					// Rolls back before reporting. The outer catch covers failures in opening the
					// connection or beginning the transaction.
					this.Transaction.Rollback();
					this.HandlException(e);
				}
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}
		}

		public void CancelarCierre(Guid sessionID, DateTime fecha, int idSucursal)
		{
			ValidateSession(sessionID);

			try
			{
				this.Connection = DataServices.OpenConnection();

				try
				{
					this.Transaction = this.Connection.BeginTransaction();
					ConteoService service = new ConteoService(sessionID, this.Connection, this.Transaction);

					service.CancelarCierre(fecha, idSucursal);
					this.Transaction.Commit();
				}
				catch(Exception e)
				{
					this.Transaction.Rollback();
					this.HandlException(e);
				}
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}
		}

		public ConteoInfo EnqueueConteo(Guid sessionID, ConteoInfo conteo)
		{
			ValidateSession(sessionID);

			try
			{
				this.Connection = DataServices.OpenConnection();

				try
				{
					this.Transaction = this.Connection.BeginTransaction();
					ConteoService service = new ConteoService(sessionID, this.Connection, this.Transaction);

					conteo = service.EnqueueConteo(conteo);
					this.Transaction.Commit();
				}
				catch(Exception e)
				{
					this.Transaction.Rollback();
					// Rethrown after rollback so the outer catch passes it to HandlException once.
					// Unlike the other transactional methods, this inner catch does not report the
					// error itself.
					throw e;
				}
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			// Returns the service's result on success. On failure, if HandlException returns, the
			// caller gets its own argument back unchanged.
			return conteo;
		}

		public void Procesar(Guid sessionID, ConteoInfo conteo)
		{
			ValidateSession(sessionID);

			try
			{
				this.Connection = DataServices.OpenConnection();

				try
				{
					this.Transaction = this.Connection.BeginTransaction();
					ConteoService service = new ConteoService(sessionID, this.Connection, this.Transaction);

					// Validar must run before Procesar. Both share the transaction, so a
					// validation failure leaves nothing committed.
					service.Validar(conteo);
					service.Procesar(conteo);
					this.Transaction.Commit();
				}
				catch(Exception e)
				{
					this.Transaction.Rollback();
					this.HandlException(e);
				}
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}
		}

		public bool IsRutaProcesada(Guid sessionID, int idRutaReparto, DateTime fechaCobro)
		{
			ValidateSession(sessionID);
			// Defaults to false, which is also the answer when the check fails and HandlException
			// returns.
			bool processed = false;

			try
			{
				this.Connection = DataServices.OpenConnection();

				ConteoService svcConteo = new ConteoService(sessionID, this.Connection, this.Transaction);
				processed = svcConteo.IsRutaProcesada(idRutaReparto, fechaCobro);
			}
			catch(Exception e)
			{	
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			return processed;
		}

		public byte[] ToPdf(Guid sessionID, ConteoInfo conteo)
		{
			ValidateSession(sessionID);
			byte[] doc = null;

			try
			{
				this.Connection = DataServices.OpenConnection();
				ConteoService service = new ConteoService(sessionID, this.Connection);

				// The session identifier is passed again to the service along with the conteo. doc
				// stays null if generation fails.
				doc = service.ToPdf(sessionID, conteo);	
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			return doc;
		}
	}
}

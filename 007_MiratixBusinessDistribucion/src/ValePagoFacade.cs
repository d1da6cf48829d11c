/*
 * Extends the generic document facade for vale payments with a query listing pending items between
 * two dates, narrowed by a filter string and a branch.
 */
using System;
using System.Collections.Generic;

using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{
	public class ValePagoFacade : DocumentFacade<ValePagoInfo, ValePagoDetail, ValePagoService>
	{
		public ValePagoFacade() : base(new ValePagoService())
		{
		}

		public List<ValePagoPendiente> Pendientes(Guid sessionID, DateTime fechaIni, DateTime fechaFin, string filtro, int idSucursal)
		{
			ValidateSession(sessionID);
			// Starts empty so a failed query yields an empty list when HandlException returns
			// instead of throwing.
			List<ValePagoPendiente> pendientes = new List<ValePagoPendiente>();

			try
			{
				this.Connection = DataServices.OpenConnection();
				ValePagoService svcVale = new ValePagoService(sessionID, this.Connection, this.Transaction);

				pendientes = svcVale.Pendientes(fechaIni, fechaFin, filtro, idSucursal);
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			return pendientes;
		}
	}
}

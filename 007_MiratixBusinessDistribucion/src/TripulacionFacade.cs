/*
 * Adds to the generic document facade a query that prepares crew detail lines for a new document
 * of a given crew type and branch.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Distribucion
{
	public class TripulacionFacade : DocumentFacade<TripulacionInfo, TripulacionDetail, TripulacionService>
	{
		public TripulacionFacade() : base(new TripulacionService())
		{
		}

		public List<TripulacionDetail> DetailNewDocument(Guid sessionID, string tipoTripulacion, int idSucursal)
		{
			ValidateSession(sessionID);

			// An empty list, not null, is returned if the service call fails and HandlException
			// returns.
			List<TripulacionDetail> tripulantes = new List<TripulacionDetail>();

			try
			{
				this.Connection = DataServices.OpenConnection();
				TripulacionService svcService = new TripulacionService(sessionID, this.Connection);

				tripulantes = svcService.DetailNewDocument(tipoTripulacion, idSucursal);
			}
			catch(Exception e)
			{
				this.HandlException(e);
			}
			finally
			{
				DataServices.CloseConnection(this.Connection);
			}

			return tripulantes;
		}
	}
}

/*
 * Adds DetailNew to the CostoPresupuesto facade. DetailNew validates the session, opens a
 * connection, asks the service for the detail lines of a new cost document based on the given
 * presupuesto, and closes the connection.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
	public class CostoPresupuestoFacade: DocumentFacade<CostoPresupuestoInfo, CostoPresupuestoDetail, CostoPresupuestoService>
	{
		public CostoPresupuestoFacade() : base(new CostoPresupuestoService()) {}

        public List<CostoPresupuestoDetail> DetailNew(Guid sessionID, string idPresupuesto)
        {
            base.ValidateSession(sessionID);
            List<CostoPresupuestoDetail> lista = new List<CostoPresupuestoDetail>();
            try
            {
                this.Connection = DataServices.OpenConnection();
                // Passes whatever Transaction the facade currently holds, because no transaction
                // is started here.
                CostoPresupuestoService service = new CostoPresupuestoService(sessionID, Connection, Transaction);
                lista = service.DetailNew(idPresupuesto);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(this.Connection); }

            // An empty list, not null, comes back when the failure was handled without rethrowing.
            return lista;
        }
	}
}

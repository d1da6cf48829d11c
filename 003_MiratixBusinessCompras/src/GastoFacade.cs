/*
 * Gasto facade with two additions. DetailNew builds new expense detail lines from a presupuesto id
 * on a plain connection. UpdateComprobantes writes an expense's receipts inside one transaction.
 * Both close the connection in finally.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
	public class GastoFacade: DocumentFacade<GastoInfo, GastoDetail, GastoService>
	{
		public GastoFacade() : base(new GastoService()) {}

        public List<GastoDetail> DetailNew(Guid sessionID, string idPresupuesto)
        {
            base.ValidateSession(sessionID);
            // Starts empty so a handled failure yields an empty list instead of null.
            List<GastoDetail> lista = new List<GastoDetail>();

            try
            {
                this.Connection = DataServices.OpenConnection();
                GastoService service = new GastoService(sessionID, Connection, Transaction);
                lista = service.DetailNew(idPresupuesto);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(this.Connection); }

            return lista;
        }

        public void UpdateComprobantes(Guid sessionID, GastoInfo gasto)
        {
            base.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    // The transaction is begun directly on the connection rather than through
                    // DataServices.BeginTransaction as in the other facades.
                    this.Transaction = this.Connection.BeginTransaction();

                    GastoService service = new GastoService(sessionID, this.Connection, this.Transaction);

                    service.UpdateComprobantes(gasto);

                    // Commit only follows a successful service.UpdateComprobantes, so all receipt
                    // changes for the gasto are saved together or not at all.
                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // After rollback, the error goes to HandlException here. The outer catch only
                    // sees errors from opening the connection or beginning the transaction, or
                    // anything HandlException itself throws.
                    this.Transaction.Rollback();
                    HandlException(ex);
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(this.Connection); }

        }
	}
}

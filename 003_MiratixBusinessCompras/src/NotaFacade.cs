/*
 * Adds DetailNew to the Nota facade. DetailNew validates the session, opens a connection, asks
 * NotaService for new note detail lines for one supplier, and closes the connection.
 */
using System;
using Miratix.Data;
using Miratix.Kernel.Business;
using System.Collections.Generic;

namespace Miratix.Business.Compras
{
	public class NotaFacade: DocumentFacade<NotaInfo, NotaDetail, NotaService>
	{
		public NotaFacade() : base(new NotaService()) {}
        /// <summary>
        /// The lines are keyed by supplier id, unlike the presupuesto-based DetailNew methods. An
        /// empty list is returned on a handled failure.
        /// </summary>
        public List<NotaDetail> DetailNew(Guid sessionID, int idProveedor)
        {
            base.ValidateSession(sessionID);
            List<NotaDetail> lista = new List<NotaDetail>();

            try
            {
                this.Connection = DataServices.OpenConnection();
                NotaService service = new NotaService(sessionID, Connection, Transaction);
                lista = service.DetailNew(idProveedor);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(this.Connection); }

            return lista;
        }
	}
}

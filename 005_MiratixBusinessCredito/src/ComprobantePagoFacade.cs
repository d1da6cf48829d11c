/*
 * Exposes ComprobantePago documents through the generic document facade, with a
 * ComprobantePagoService doing the work. It adds one operation that builds a receipt's XML and
 * then stamps it, both inside a single database transaction.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using System;
namespace Miratix.Business.Credito
{
    public class ComprobantePagoFacade : DocumentFacade<ComprobantePagoInfo, ComprobantePagoDetail, Business.Credito.ComprobantePagoService>
    {
        public ComprobantePagoFacade()
            : base(new ComprobantePagoService())
        {
        }

        public void GenerarXML(Guid sessionID, string idComprobantePago)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                this.Transaction = this.Connection.BeginTransaction();

                // The service is bound to this call's connection and transaction. XML generation
                // and stamping therefore commit or roll back together.
                Business.Credito.ComprobantePagoService service = new ComprobantePagoService(sessionID, this.Connection, this.Transaction);
                service.GenerarXML(idComprobantePago);
                service.Timbrar(idComprobantePago);

                this.Transaction.Commit();
            }
            catch (Exception)
            {
                DataServices.RollbackTransaction(this.Transaction);
                // Errors are rolled back and rethrown to the caller as they are, without going
                // through HandlException.
                throw;
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }
    }
}

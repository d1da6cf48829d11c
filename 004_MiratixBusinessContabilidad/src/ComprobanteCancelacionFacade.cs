/*
 * Facade over ComprobanteCancelacionService that adds one transactional operation, EvaluarProceso,
 * to the inherited document facade behaviour.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Provides the properties and methods for the ComprobanteCancelacionFacade class.
    /// </summary>
    public class ComprobanteCancelacionFacade : DocumentFacade<ComprobanteCancelacionInfo, ComprobanteCancelacionDetail, ComprobanteCancelacionService>
    {
        /// <summary>
        /// Initializes a new instance of the ComprobanteCancelacionFacade class.
        /// </summary>
        public ComprobanteCancelacionFacade()
            : base(new ComprobanteCancelacionService())
        {
        }

        /// <summary>
        /// Validates the session, then opens a connection and runs the service's EvaluarProceso
        /// inside a transaction that is committed on success. Any failure rolls back and goes to
        /// HandlException, and the connection is closed in every case.
        /// </summary>
        public void EvaluarProceso(Guid sessionID, string idComprobanteCancelacion)
        {
            base.ValidateSession(sessionID);
            try
            {
                base.Connection = DataServices.OpenConnection();
                try
                {
                    base.Transaction = base.Connection.BeginTransaction();
                    var service = new ComprobanteCancelacionService(sessionID, base.Connection, base.Transaction);

                    service.EvaluarProceso(idComprobanteCancelacion);

                    base.Transaction.Commit();
                }
                catch (Exception)
                {
                    // Rolling back before rethrowing keeps the service's writes from persisting,
                    // and the outer catch still sees the error.
                    base.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(base.Connection);
            }
        }
    }
}

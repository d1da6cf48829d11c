/*
 * Queued job that calls ComprobanteFiscalService.Export for each id in its JSON idComprobantes,
 * all on the job's connection and transaction. Enqueue throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;

using System.Data;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Security;
using Newtonsoft.Json;

namespace Miratix.Business.Contabilidad
{
    public class JobExportarComprobantes : IQueueable
    {
        SessionInfo Session;
        IDbConnection Connection;
        IDbTransaction Transaction;

        #region Interface Members

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;
            Session = job.Session;

            // Deserialization sits outside the try, so malformed parameters surface as
            // Newtonsoft's own exception rather than the BusinessException below.
            Parameters parameters = JsonConvert.DeserializeObject<Parameters>(job.Parameters); 

            try
            {

                // Exports run in list order, and the first failure leaves the loop, so later ids
                // are not exported. A null idComprobantes also ends up in the catch.
                foreach (string idComprobante in parameters.idComprobantes)
                {
                    ComprobanteFiscalService comprobanteFiscaService = new ComprobanteFiscalService(Session.SessionID, Connection, Transaction);
                    comprobanteFiscaService.Export(idComprobante);

                }

            }
            catch (Exception ex)
            {

                throw new BusinessException("Error al sincronizar el comprobante fiscal a la base de datos de Dorrivan.", ex);
            }
        }

        #endregion Interface Members
        public class Parameters
        {
            public List<string> idComprobantes { get; set; }
        }
    }
}

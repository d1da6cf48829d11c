/*
 * Queue job that validates comprobantes for one date. It reads a "fecha" value from the job's JSON
 * parameters, parses it as yyyy-MM-dd with the invariant culture, and hands the date and the job's
 * session to ComprobanteFiscalFacade.ValidarComprobanteSAT. The connection and transaction given
 * to Execute are not used.
 */
using Miratix.Kernel;
using Miratix.Kernel.Queue;
using System;
using Newtonsoft.Json.Linq;
using System.Globalization;
using Miratix.Kernel.Business;

namespace Miratix.Business.Contabilidad
{
    public class JobValidarComprobante : IQueueable
    {
        public void Enqueue(ScheduleInfo schedule, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, System.Data.IDbConnection connection, System.Data.IDbTransaction transaction)
        {
            try
            {
                JObject o = JObject.Parse(job.Parameters);
                // A missing "fecha" key or any other date format, for example dd/MM/yyyy, throws
                // here and ends up wrapped in a BusinessException below.
                var fecha = DateTime.ParseExact(o["fecha"].ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture);

                ComprobanteFiscalFacade facade = new ComprobanteFiscalFacade();
                facade.ValidarComprobanteSAT(job.Session.SessionID, fecha);
            }
            catch (BusinessException iEx)
            {
                // BusinessExceptions from the facade are rethrown as they are; every other
                // exception is wrapped with a fixed message.
                throw iEx;
            }
            catch (Exception iEx)
            {
                throw new BusinessException("Ocurrió un problema al validar los comprobantes por fecha del sistema", iEx);
            }
        }
    }
}

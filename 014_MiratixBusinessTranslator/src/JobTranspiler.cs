/*
 * Runs a transpilation as a queued job. It builds a TranspilerInfo from the job's parameters
 * through TranspilerService, using the job's session, connection and transaction. It sets
 * Referencia to the job ID and passes the result to TranspilerFacade. Scheduling through Enqueue
 * always throws a BusinessException.
 */
using Miratix.Kernel.Queue;
using System.Data;
using Newtonsoft.Json;
using Miratix.Kernel.Business;

namespace Miratix.Business.Translator
{
    public class JobTranspiler : IQueueable
    {
        public const string TAG = "TRANSLATOR_TRANSPILER";

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            var transpilerService = new TranspilerService(job.Session.SessionID, connection, transaction);
            var transpilerInfo = transpilerService.Create(job.Parameters);
            transpilerInfo.Referencia = job.ID.ToString();

            var facade = new TranspilerFacade();
            facade.Transpiler(job.Session.SessionID, transpilerInfo);
        }

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new BusinessException("Method not supported");
        }
    }

}

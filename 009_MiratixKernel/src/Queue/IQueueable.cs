/*
 * Queue job contract: Execute runs a Job and Enqueue schedules from a ScheduleInfo. Enqueue's
 * transaction is optional and defaults to null.
 */
using Miratix.Kernel.Business;
using System.Collections.Generic;
using System.Data;

namespace Miratix.Kernel.Queue
{
    public interface IQueueable
    {
        void Execute(Job job, IDbConnection connection, IDbTransaction transaction);
        void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null);
    }
}

/*
 * Runs a credit closing through CuentaPorCobrarFacade.CierreCreditos, using the job's session and
 * an integer read from the job parameters. The job can only be executed, because Enqueue throws.
 */
namespace Miratix.Business.Credito.Jobs
{
  using System;
  using System.Data;
  using Miratix.Kernel.Business;
  using Miratix.Kernel.Queue;
  using Miratix.Kernel.Security;
  using Miratix.Kernel.Tracing;

  //Job para el cierre de crédito 
  internal class JobCierreCredito : IQueueable
  {
    private SessionInfo Session;

    public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
    {
      throw new NotSupportedException();
    }

    public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
    {
      Session = job.Session;
      CierreCredito(job);
    }

    private void CierreCredito(Job job)
    {  
      CuentaPorCobrarFacade cxcfacade = new CuentaPorCobrarFacade();
      // Parameters must hold integer text: other text throws a FormatException, and a null string
      // converts to 0.
      cxcfacade.CierreCreditos(Session.SessionID, Convert.ToInt32(job.Parameters));
    }
  }
}

using System;
using System.Data;
using Miratix.Kernel.Queue;

namespace Miratix.Business.Distribucion
{
    /// <summary>
    /// La otra mitad de JobLoteImpresionCFDI: el trabajo no se programa solo, lo encola ClienteService.GenerarImpresionLoteCFDI con sus parámetros.
    /// </summary>
    public partial class JobLoteImpresionCFDI
    {
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Queue job that refreshes comprobante templates. Execute stores the job's connection and
 * transaction, and LoadPlantillas uses them to ask the Accounting schema's fxPlantillasToDownload
 * function which templates need downloading. Each returned row's ID is then passed to
 * PlantillaComprobanteFacade.DownloadFile under the job's session. BusinessExceptions pass
 * through, and other errors are wrapped in one.
 */
using Miratix.Kernel;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using System;
using System.Data;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class JobPlantillaComprobante : IQueueable
    {
        IDbConnection Connection;
        IDbTransaction Transaction;

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            try
            {
                // These must be set before LoadPlantillas runs, because that method reads the
                // fields rather than taking parameters.
                this.Connection = connection;
                this.Transaction = transaction;
                DataTable dtPlantillas = this.LoadPlantillas();


                PlantillaComprobanteFacade facade = new PlantillaComprobanteFacade();
                foreach (DataRow item in dtPlantillas.Rows)
                {
                    // The cast unboxes ID as int, so the column must come back as a 32-bit
                    // integer. The first failing download stops the loop for the remaining rows.
                    facade.DownloadFile(job.Session.SessionID, (int)item["ID"]);
                }
            }
            catch (BusinessException iEx)
            {
                throw iEx;
            }
            catch (Exception iEx)
            {
                throw new BusinessException("Ocurrió un problema al validar los comprobantes por fecha del sistema", iEx);
            }
        }

        /// <summary>
        /// Funcion para obtener las plantillas que hay que descargar/Actualizar
        /// </summary>
        public DataTable LoadPlantillas()
        {
            try
            {
                // Runs on the job's connection and transaction. Any error is wrapped with a
                // message about querying the templates.
                FunctionSQL fn = new FunctionSQL("Accounting", "fxPlantillasToDownload", this.Connection, this.Transaction);
                return fn.GetTable();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar las plantillas a descargar", ex);
            }
        }

    }
}

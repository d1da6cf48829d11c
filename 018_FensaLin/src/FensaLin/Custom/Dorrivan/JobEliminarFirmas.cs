/*
 * Deletes stored signature files and their records as a queued job. Enqueue schedules a
 * parameterless entry under CUSTOM_ELIMINA_FIRMAS. Execute loads the system session into the
 * Session field before calling EliminarFirmas, which needs that session for every facade call.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;
using System;
using System.Data;
using System.IO;
namespace FensaLin.Custom.Dorrivan
{
    public class JobEliminarFirmas : IQueueable
    {
        private SessionInfo Session;

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            try
            {
                Session = SystemSession;
                JobService jobService = new JobService(Session.SessionID, connection, transaction);

                Job X = new Job();
                X.ReferenceDate = DateTime.Now;
                X.Parameters = "";
                // Reference is the current minute as yyyyMMddHHmm followed by the schedule
                // identity, so two enqueues of one schedule within the same minute produce the
                // same reference.
                X.Reference = DateTime.Now.ToString("yyyyMMddHHmm") + schedule.Identity;
                X.ScheduleDate = DateTimeOffset.Now;

                jobService.EnqueueJob("CUSTOM_ELIMINA_FIRMAS", X);

            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al programar la carga de información", ex);
            }

        }
        /// <summary>
        /// Each row supplies a file path in Firma and the key pair IdPedidoTit and FechaPedido. The
        /// record is deleted whether or not the file existed or could be removed. Any facade
        /// failure stops the loop and leaves the remaining rows untouched.
        /// </summary>
        private void EliminarFirmas() {


            try
            {
                DataTable tbl = new DataTable();

                PedidoFacade facade = new PedidoFacade();
                tbl = facade.GetFirmasEliminar(Session.SessionID);

                foreach (DataRow dr in tbl.Rows) {

                    if (File.Exists(dr["Firma"].ToString()))
                    {
                        try
                        {
                            // A failed file delete is ignored so that the record deletion below
                            // still runs for this row.
                            File.Delete(dr["Firma"].ToString());
                        }
                        catch (Exception) { }
                    }

                    facade.DeleteFirma(Session.SessionID, dr["IdPedidoTit"].ToString(), dr["FechaPedido"].ToString());
                
                }
            } catch (Exception e)
            {
                throw new BusinessException("Error al eliminar las firmas ", e);
            }
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            Session = SystemSession;
            EliminarFirmas();

        }

    }
}

/*
 * Receives every transfer listed by Inventory.fxTransferenciasTit_JobRecibir. For each id it moves
 * the transfer through the workflow procedure and records that it was received automatically, both
 * in one transaction. Execute copies the job's connection, transaction and session into fields and
 * then calls Recibir. Recibir reads the whole list first and then handles rows in order. The first
 * failure stops the loop, while transfers already handled stay committed.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using System;
using System.Data;

namespace FensaLin.Custom.Dorrivan
{
    /// <summary>
    /// This job receives pending stock transfers one by one, each in its own transaction on the
    /// "DorrivanZalteza" connection.
    /// </summary>
    public class JobRecibirTransferenciasAutomaticamente : IQueueable
    {
        #region Variables

        private SessionInfo Session;
        private IDbConnection Connection;
        private IDbTransaction Transaction;

        #endregion

        /// <summary>
        /// Este job sólo se ejecuta desde entradas ya encoladas (sus parámetros los pone quien lo encola), no se programa.
        /// </summary>
        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new BusinessException("Method not supported");
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            Connection = connection;
            Transaction = transaction;
            Session = job.Session;
            Recibir(job);
        }

        private void Recibir(Job job)
        {
            // The list is fully loaded before any transfer is touched, so receiving transfers
            // cannot change which rows this run visits.
            DataTable transferenciasTable = getTransferencias();

            foreach (DataRow row in transferenciasTable.Rows)
            {
                AceptarTransferencia(row["IdTransferenciaTit"].ToString());
            }
        }

        private DataTable getTransferencias()
        {
            DataTable transferenciasTable = new DataTable();
            try
            {
                // The list is read on a separate "DorrivanZalteza" connection. If Fill throws, Close is
                // skipped.
                IDbConnection Connetion = DataServices.OpenConnection("DorrivanZalteza");

                FunctionSQL fn = new FunctionSQL("Inventory", "fxTransferenciasTit_JobRecibir", Connetion);
                fn.Fill(transferenciasTable);

                Connetion.Close();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener listado de transferencias para recibir automáticamente", ex);
            }
            return transferenciasTable;
        }

        private void AceptarTransferencia(string transferencia)
        {
            // Opened outside the try so finally can always close it. If OpenConnection itself
            // throws, that exception leaves this method unwrapped.
            IDbConnection Connetion = DataServices.OpenConnection("DorrivanZalteza");
            try
            {
                // This local variable hides the Transaction field, so everything below runs in a
                // transaction owned by this connection, not in the job's transaction.
                IDbTransaction Transaction = Connetion.BeginTransaction();

                try
                {
                    var sp = new StoredProcedure("Inventory", "TransferenciasTitWorkflow", Connetion, Transaction);
                    sp.Parameters.Add("@ID", DbType.String).Value = transferencia;
                    // Status 21, user 2 and PC name "Job" are fixed values sent with every
                    // transfer.
                    sp.Parameters.Add("@IdStatus", DbType.Int32).Value = 21;
                    sp.Parameters.Add("@UserUpdate", DbType.Int32).Value = 2;
                    sp.Parameters.Add("@PCUpdate", DbType.String).Value = "Job";
                    sp.Execute();

                    //Grabar que la transferencia se recibió automáticamente
                    sp = new StoredProcedure("Inventory", "TransferenciasRecibidasAutomaticamenteINS", Connetion, Transaction);
                    // Runs in the same transaction as the workflow call, so the status change and
                    // this record commit or roll back together.
                    sp.Parameters.Add("@IdTransferenciaTit", DbType.String).Value = transferencia;
                    sp.Execute();

                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    // After the rollback the error is wrapped twice: the inner message names the
                    // transfer id and the outer one is generic.
                    throw new BusinessException(string.Format("Error al recibir la transferencia automáticamente: Transferencia {0}", transferencia), ex);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al aceptar la transferencia automáticamente", ex);
            }
            finally
            {
                Connetion.Close();
            }
        }
    }
}

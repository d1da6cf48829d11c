/*
 * Sends each restructuring's detail rows to the stored procedure
 * ActualizaReestructuraOniliDorrivan. Execute stores the job's connection, transaction and session
 * in fields before ActualizarReestructuras reads them. The headers and their details are loaded
 * through ReestructuraDistribucionService on the job's connection. The loop then replaces
 * Connection and Transaction with its own: one new connection per header and one committed
 * transaction per detail row. A failure rolls back only the current row's transaction, so rows
 * committed earlier stay written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;
using static Miratix.Kernel.Server;

namespace FensaLin.Custom.Distribucion
{
    /// <summary>
    /// Queued job that pushes each pending restructuring to the stored procedure
    /// ActualizaReestructuraOniliDorrivan, one transaction per detail row.
    /// </summary>
    public class JobActualizaReestructuraSistemas : IQueueable
    {
        /// <summary>
        /// Taken from SystemSession rather than the job, so the restructuring service runs under
        /// the system session ID even though Execute also records job.Session.
        /// </summary>
        Guid sessionID = SystemSession.SessionID;
        SessionInfo Session;
        IDbConnection Connection;
        IDbTransaction Transaction;

        /// <summary>
        /// Public tag constant; nothing in this class reads it.
        /// </summary>
        public const string TAG = "REESTRUCTURA_UPDATE";

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
        }

        /// <summary>
        /// The fields must be set first, because ActualizarReestructuras reads Connection and
        /// Transaction from them rather than taking parameters.
        /// </summary>
        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            this.Connection = connection;
            this.Transaction = transaction;
            this.Session = job.Session;

            ActualizarReestructuras(job);
        }

        public void ActualizarReestructuras(Job job)
        {
            try
            {
                List<ReestructuraDistributionInfo> lstReestructuras = new List<ReestructuraDistributionInfo>();

                // Built while the fields still hold the job's connection and transaction, so the
                // headers and details load inside the job's transaction before the loop swaps the
                // fields.
                var reeServ = new ReestructuraDistribucionService(sessionID, Connection, Transaction);

                DataTable resulTable = new DataTable();

                // Each header returned already carries its detail list, queried by IdReestructura.
                lstReestructuras = reeServ.ReestructuraTituloGETJOB();

                foreach (ReestructuraDistributionInfo rein in lstReestructuras)
                {
                    // Overwrites the field, so from here on Connection is the connection opened
                    // for this header, not the job's.
                    Connection = DataServices.OpenConnection();

                    try
                    {
                        foreach (ReestructuraDistribucionDetail reDet in rein.ReestructuraDetalle)
                        {
                            // One transaction per detail row. For three rows there are three
                            // begin/commit pairs, and an error on the third row rolls back only
                            // that row.
                            Transaction = Connection.BeginTransaction();

                            ReestructuraDistribucionDetail drInfo = new ReestructuraDistribucionDetail();

                            drInfo = reDet;

                            // Only headers with status E, Q or B call the procedure. For any other
                            // status each row still opens and commits a transaction that runs no
                            // command.
                            if (rein.Estatus == Convert.ToChar("E") || rein.Estatus == Convert.ToChar("Q") || rein.Estatus == 'B')
                            {
                                //Procedure para la sincronización de una reestructura
                                StoredProcedure QryCommand = new StoredProcedure("Distribution", "ActualizaReestructuraOniliDorrivan", Connection, Transaction);
                                // The restructuring ID comes from the header; every other argument
                                // comes from the current detail row.
                                QryCommand.Parameters.Add("@IdReestructura", DbType.Int32).Value = rein.IdReestructura;

                                QryCommand.Parameters.Add("@IdCliente", DbType.Int32).Value = reDet.IdCliente;
                                QryCommand.Parameters.Add("@CodigoSucursal", DbType.String).Value = reDet.CodigoSucursal;
                                QryCommand.Parameters.Add("@CodigoZona", DbType.String).Value = reDet.CodigoZona;
                                QryCommand.Parameters.Add("@CodigoRuta", DbType.String).Value = reDet.CodigoRuta;
                                QryCommand.Parameters.Add("@CodigoFrecuencia", DbType.String).Value = reDet.CodigoFrecuencia;
                                QryCommand.Parameters.Add("@IdSucursalAnt", DbType.Int32).Value = reDet.IdSucursalAnt;
                                QryCommand.Parameters.Add("@IdZonaAnt", DbType.Int32).Value = reDet.IdZonaAnt;
                                QryCommand.Parameters.Add("@IdFrecuenciaAnt", DbType.Int32).Value = reDet.IdFrecuenciaAnt;
                                QryCommand.Parameters.Add("@IdRutaAnt", DbType.Int32).Value = reDet.IdRutaAnt;
                                QryCommand.Parameters.Add("@CodigoClienteDorrivan", DbType.String).Value = reDet.CodigoClienteDorrivan;
                                QryCommand.Parameters.Add("@IdClienteDestino", DbType.Int32).Value = reDet.IdClienteDestino;

                                QryCommand.Execute();

                            }

                            Transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Rolls back the transaction of the row that failed, then rethrows. The
                        // outer catch wraps this exception a second time.
                        Transaction.Rollback();
                        throw new BusinessException("Error de conexión actualiza reestructura", ex);
                    }
                    finally
                    {
                        // Closes this header's connection whether its rows succeeded or not.
                        Connection.Close();
                    }

                }
            }
            catch (Exception ex)
            {
                // The per-detail transaction was already rolled back above, and the queue runner
                // rolls back the one the job received when this error reaches it.
                throw new BusinessException("Error de conexión", ex);
            }
            finally
            {
                // Closes whatever Connection holds at this point. That is the job's own connection
                // when no headers were loaded, otherwise the connection opened for the last
                // header.
                DataServices.CloseConnection(this.Connection);
            }
        }
    }
}

/*
 * Creates credit notes automatically for loan postings that are still pending. Execute stores the
 * caller's connection, transaction and session, then GenerarNotas reads the pending rows through
 * fxPrestamosAfectacionesPendientes. For each row, GenerarNota opens its own connection and
 * transaction, creates the note and marks the posting through setNota, then commits. Each note is
 * therefore committed on its own, and a failure stops the loop while notes already created stay
 * committed. Enqueue throws, so this job cannot be scheduled through that method.
 */
using System;
using System.Data;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Queue;
using Miratix.Kernel.Security;

namespace Miratix.Business.Credito
{
    class JobPrestamosAfectaciones : IQueueable
    {
        /// <summary>
        /// Shared by the private methods instead of being passed as arguments; GenerarNota replaces
        /// Connection and Transaction for each note.
        /// </summary>
        private SessionInfo Session;
        private IDbConnection Connection;
        private IDbTransaction Transaction;

        public void Enqueue(ScheduleInfo schedule, IDbConnection connection, IDbTransaction transaction = null)
        {
            throw new NotSupportedException();
        }

        public void Execute(Job job, IDbConnection connection, IDbTransaction transaction)
        {
            // AfectacionesPendientes runs before any GenerarNota call, so it is the only step that
            // uses the caller's connection and transaction.
            Connection = connection;
            Transaction = transaction;
            Session = job.Session;
            GenerarNotas(job);
        }

        /// <summary>
        /// Método interno para la generación de Notas de Crédito que se deben generar de manera automática
        /// </summary>
        private void GenerarNotas(Job job)
        {
            try
            {
                DataTable dtNotas = new DataTable();

                dtNotas = AfectacionesPendientes();

                foreach (DataRow registro in dtNotas.Rows)
                {
                    string idCxC = registro["IdCuentaPorCobrar"].ToString();
                    // The cast expects a decimal column; a DBNull or other type throws, and the
                    // outer catch wraps that error.
                    decimal importe = (decimal)registro["Abono"];
                    int idDeudor = (int)registro["IdDeudor"];
                    int idGrupoDeudor = (int)registro["IdGrupoDeudor"];
                    
                    // The note amount is always positive: an Abono of -150.00 is sent as 150.00.
                    GenerarNota(idCxC, Math.Abs(importe), idDeudor, idGrupoDeudor);
                }
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener listado de notas pendientes.", ex);
            }
        }

        /// <summary>
        /// Método interno para Generar la Nota de credito.
        /// </summary>
        private void GenerarNota(string idCxC, decimal importe, int idDeudor, int idGrupoDeudor)
        {
            try
            {
                // Overwrites the field, so setNota also works on this new connection instead of
                // the caller's.
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    CuentaPorCobrarInfo ObjCxC = new CuentaPorCobrarInfo();
                    CuentaPorCobrarService ObjCxCService = new CuentaPorCobrarService(Session.SessionID, Connection, Transaction);
                    NotaInfo nota = new NotaInfo();
                    NotaService ObjNotaService = new NotaService(Session.SessionID, Connection, Transaction);

                    ObjCxC = ObjCxCService.GetDetail(idCxC);

                    // Only the Identity of the generated note is kept, to link it to the account.
                    string IdNotaCredito = ObjNotaService.GenerarNota(ObjCxC, importe, idDeudor, idGrupoDeudor).Identity;
                    // Runs inside the same transaction, so the note and its mark are committed
                    // together or rolled back together.
                    setNota(ObjCxC.Identity, IdNotaCredito);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw new BusinessException("Error al generar nota de crédito.", ex);
                }
            }
            catch (Exception ex)
            {
                // Wraps every exception from the block above, including the BusinessException
                // thrown after a rollback.
                throw new BusinessException("Error al conectarse a la base de datos.", ex);
            }
            finally
            {
                Connection.Close();
            }
        }

        /// <summary>
        /// Nota de credito pendiente de generar con carga.
        /// </summary>
        private DataTable AfectacionesPendientes()
        {
            DataTable dtPendientes = new DataTable();
            try
            {
                // Reads with the fields set in Execute.
                FunctionSQL pendiente = new FunctionSQL("Credit", "fxPrestamosAfectacionesPendientes", Connection, Transaction);
                pendiente.Fill(dtPendientes);
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener las afectaciones pendientes.", ex);
            }
            return dtPendientes;
        }
        
        /// <summary>
        /// Stores the note id against the account, so the posting can be linked to the note created
        /// for it.
        /// </summary>
        private void setNota(string idCuentaPorCobrar, string idNota)
        {
            try
            {
                StoredProcedure sp = new StoredProcedure("Credit", "PrestamosAfectacionesSetNota", Connection, Transaction);
                sp.Parameters.Add("@IdCxC", DbType.String).Value = idCuentaPorCobrar;
                sp.Parameters.Add("@IdNota", DbType.String).Value = idNota;
                sp.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al marcar PrestamosAfectaciones.", ex);
            }
        }
    }
}

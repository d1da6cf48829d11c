/*
 * Entry points that run payroll (nómina) operations through NominaService, each on a connection
 * opened for the call and closed in finally. Calculating and queueing run in one transaction that
 * is committed at the end, or rolled back and rethrown to HandlException. Stamping instead opens
 * one transaction per employee's receipt. Every method validates the session first and assigns the
 * Connection and Transaction members rather than locals, so those members hold the objects of the
 * latest call.
 */
using System;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;
using Microsoft.Reporting.WebForms;

namespace Miratix.Business.RH
{
    public class NominaFacade : DocumentFacade<NominaInfo, NominaDetail, NominaService>
    {
        public NominaFacade() : base(new NominaService()) { }

        /// <summary>
        /// Like the enqueue methods, this one calls ValidateSession before opening the
        /// connection.
        /// </summary>
        public void CalcularNomina(Guid sessionID, string idNomina)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    NominaService Service = new NominaService(sessionID, Connection, Transaction);
                    // Loading and calculating share one transaction, so the calculation commits
                    // only if neither step throws; a failure in either rolls back both.
                    NominaInfo nomina = Service.GetDetail(idNomina);
                    Service.CalcularNomina(nomina);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        /// <summary>
        /// Timbra los recibos de la nómina (los que GenerarRecibosNomina le ligó), cada uno como su paso
        /// INVOICE en recibos-nominas/next-step: en su propia transacción, así un recibo que falla no
        /// deshace los ya timbrados.
        /// </summary>
        public void TimbrarNomina(Guid sessionID, string idNomina)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                // Used only to read the nómina; the per-receipt writes go through their own
                // ReciboNominaService built inside each transaction.
                NominaService Service = new NominaService(sessionID, Connection, Transaction);
                NominaInfo nomina = Service.GetDetail(idNomina);
                // Rethrowing from the lambda ends ForEach, so employees after a failing one are
                // not attempted in this call.
                nomina.Empleados.ForEach(empleado =>
                {
                    Transaction = Connection.BeginTransaction();
                    try
                    {
                        ReciboNominaService reciboSvc = new ReciboNominaService(sessionID, Connection, Transaction);
                        reciboSvc.NextStep(empleado.IdReciboNomina, "INVOICE");
                        Transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        Transaction.Rollback();
                        throw ex;
                    }
                });
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }

        public void EnqueueCalcular(Guid sessionID, string idNomina)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    NominaService Service = new NominaService(sessionID, Connection, Transaction);
                    // The enqueue happens inside the transaction, so it is kept only if Commit is
                    // reached; any failure rolls back and reaches HandlException through the outer
                    // catch.
                    Service.EnqueueCalcular(idNomina);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    
      public void EnqueueTimbrar(Guid sessionID, string idNomina)
        {
            ValidateSession(sessionID);
            try
            {
                Connection = DataServices.OpenConnection();
                try
                {
                    Transaction = Connection.BeginTransaction();
                    NominaService Service = new NominaService(sessionID, Connection, Transaction);
                    // Same shape as EnqueueCalcular: one transaction around the service call,
                    // committed on success, rolled back and rethrown on failure.
                    Service.EnqueueTimbrar(idNomina);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }
        }
    }
}

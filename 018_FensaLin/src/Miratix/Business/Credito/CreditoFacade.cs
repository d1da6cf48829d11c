/*
 * Front end for credit operations on taxpayers that share an RFC: listing repeated RFCs, listing
 * the taxpayers behind one RFC, and merging them. Each public method validates the session first.
 * The three synchronous methods then open a connection on the inherited Connection field, delegate
 * to CreditoService and close it in finally. Failures go to HandlException, and a method returns
 * its default (null or false) if that call does not throw. The merge can run directly inside a
 * transaction or be queued as a background task that later calls the same method by name.
 */
using System;
using System.Collections.Generic;
using Miratix.Kernel;
using Miratix.Kernel.Security;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Kernel.Common;
using Miratix.Kernel.Queue;

namespace Miratix.Business.Credito
{
    public class CreditoFacade : Facade
    {
        #region Contribuyentes RFC Multiplicado

        public List<ContribuyentesRfcMultiplicado> ListarContribuyentesRfcMultiplicado(Guid sessionID, int idEmpresa)
        {
            // ValidateSession runs outside the try, so anything it raises is not routed through
            // HandlException.
            ValidateSession(sessionID);
            List<ContribuyentesRfcMultiplicado> valor = null;

            try
            {
                Connection = DataServices.OpenConnection();
                CreditoService crediService = new CreditoService(sessionID, Connection);
                valor = crediService.ListarContribuyentesRfcMultiplicado(idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return valor;
        }

        public List<ContribuyenteRfcMultiplicado> ContribuyentesRfcMultiplicado(Guid sessionID, string rfc, int idEmpresa)
        {
            ValidateSession(sessionID);
            List<ContribuyenteRfcMultiplicado> valor = null;

            try
            {
                Connection = DataServices.OpenConnection();
                CreditoService crediService = new CreditoService(sessionID, Connection);
                valor = crediService.ContribuyenteRFCMultiplicado(rfc, idEmpresa);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(Connection);
            }

            return valor;
        }

        public AsyncTaskInfo AsyncUnificarContribuyentes(Guid sessionID, int idContribuyente, int idEmpresa)
        {
            ValidateSession(sessionID);
            AsyncTaskInfo valor = null;

            try
            {
                AsyncTaskFacade tasker = new AsyncTaskFacade();
                // The task is recorded by method name and an argument array.
                // UnificarContribuyentes must therefore keep this name and the parameter order
                // sessionID, idContribuyente, idEmpresa. No connection is opened here; the queued
                // call opens its own.
                valor = tasker.QueueTask(sessionID, this, "UnificarContribuyentes",
                    new Object[] { sessionID, idContribuyente, idEmpresa });
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }

            return valor;
        }

        public bool UnificarContribuyentes(Guid sessionID, int idContribuyente, int idEmpresa)
        {
            ValidateSession(sessionID);
            bool valor = false;

            try
            {
                Connection = DataServices.OpenConnection();

                try
                {
                    // The transaction starts on the connection just opened and is handed to the
                    // service, so the stored procedure runs inside it.
                    Transaction = DataServices.BeginTransaction(Connection);
                    CreditoService crediService = new CreditoService(sessionID, Connection, Transaction);
                    valor = crediService.UnificarContribuyentes(idContribuyente, idEmpresa);
                    Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rolls back before rethrowing. The outer catch then passes the error to
                    // HandlException, and finally closes the connection.
                    DataServices.RollbackTransaction(Transaction);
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

            return valor;
        }

        #endregion
    }

    /// <summary>
    /// One row per RFC that appears more than once, with the number of times it repeats; filled
    /// from a table-valued function result.
    /// </summary>
    public class ContribuyentesRfcMultiplicado
    {
        public string Rfc { get; set; }
        public int CantidadRepetidos { get; set; }
    }

    /// <summary>
    /// Detail row for one taxpayer under a repeated RFC, with its account, debtor, client and
    /// branch data and a collections subtotal.
    /// </summary>
    public class ContribuyenteRfcMultiplicado
    {
        public int IdContribuyente { get; set; }
        public string Rfc { get; set; }
        public string RazonSocial { get; set; }
        public string CuentaContrib { get; set; }
        public string NombreCuenta { get; set; }
        public string Correo { get; set; }
        public string CalleContrib { get; set; }
        public string ColoniaContrib { get; set; }
        public string CpContrib { get; set; }
        public string PoblacionContrib { get; set; }
        public int IdDeudor { get; set; }
        public string Deudor { get; set; }
        public string CalleDeudor { get; set; }
        public string ColoniaDeudor { get; set; }
        public string CpDeudor { get; set; }
        public string PoblacionDeudor { get; set; }
        public string NombreCliente { get; set; }
        public string CodigoCliente { get; set; }
        public string Sucursal { get; set; }
        public int IdSucursal { get; set; }
        public decimal SubTotalCobranzas { get; set; }
    }
}

/*
 * Facade methods for fiscal receipts that share one pattern. Each method validates the session,
 * opens a connection into the inherited Connection property, builds a ComprobanteFiscalService on
 * it and delegates the work. The connection is closed in finally whether the call succeeds or
 * fails. Validar, LoadListByProveedor and MarcarDocumentoRelacionado run without a transaction.
 * Save wraps the service call in a transaction, commits on success and rolls back on error before
 * the exception reaches HandlException.
 */
using System;
using System.Data;
using System.Data.Common;
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Common;

namespace Miratix.Business.Compras
{
    public class ComprobanteFiscalFacade : DocumentFacade<ComprobanteFiscalInfo, ComprobanteFiscalDetail, ComprobanteFiscalService>
	{
        public ComprobanteFiscalFacade() : base(new ComprobanteFiscalService()) { }

        /// <summary>
        /// Passes the raw xml and company id to the service and returns its validation result. If
        /// the service throws and HandlException returns normally, the caller gets null.
        /// </summary>
        public CFDValidationResult Validar(Guid sessionID, int idEmpresa, string xml)
        {
            CFDValidationResult Resultado = null;

            // Session validation runs before the try, so a rejected session is not routed through
            // HandlException and no connection is opened.
            base.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                ComprobanteFiscalService service = new ComprobanteFiscalService(sessionID, this.Connection);
                Resultado = service.Validar(idEmpresa, xml);

            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(this.Connection); }

            return Resultado;
        }

        public ComprobanteFiscalInfo Save(Guid sessionID, int idProveedor, int idEmpresa, int idSucursal, string xml)
        {
            
            base.ValidateSession(sessionID);
            // Starts as an empty instance, so a handled failure returns an empty receipt rather
            // than null, provided HandlException returns normally.
            ComprobanteFiscalInfo Comprobante = new ComprobanteFiscalInfo();

            try
            {
                this.Connection = DataServices.OpenConnection();
                try
                {
                    this.Transaction = DataServices.BeginTransaction(this.Connection);
                    ComprobanteFiscalService service = new ComprobanteFiscalService(sessionID, this.Connection, this.Transaction);

                    Comprobante = service.Save(idProveedor, idEmpresa, idSucursal, xml);

                    // Commit runs only after service.Save has returned, so an exception from
                    // either the save or the commit lands in the rollback below.
                    this.Transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Undoes the partial save, then rethrows so the outer catch reports the error
                    // and finally still closes the connection.
                    this.Transaction.Rollback();
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(this.Connection); }

            return Comprobante;
        }

        /// <summary>
        /// Returns the service's table of receipts for one supplier and company between the two
        /// dates. The result stays null on a handled failure.
        /// </summary>
        public DataTable LoadListByProveedor(Guid sessionID, int idEmpresa,int idProveedor, DateTimeOffset fechaInicial, DateTimeOffset fechaFinal)
        {
            DataTable result = null;
            base.ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();
                ComprobanteFiscalService service = new ComprobanteFiscalService(sessionID, this.Connection);
                result = service.LoadListByProveedor(idEmpresa, idProveedor, fechaInicial, fechaFinal);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(this.Connection); }
            return result;
        }

        /// <summary>
        /// Marca el Comprobante fiscal que ya se utilizó en alguna operación de pedidos negociación.
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="IdComprobante"></param>
        /// <param name="IdDocumentoRel"></param>
        public void MarcarDocumentoRelacionado(Guid sessionID, string IdComprobante, string IdDocumentoRel)
        {
            base.ValidateSession(sessionID);
            try
            {
                // No transaction is opened here, so the service writes the mark on the bare
                // connection.
                this.Connection = DataServices.OpenConnection();
                ComprobanteFiscalService service = new ComprobanteFiscalService(sessionID, this.Connection);

                service.MarcarDocumentoRelacionado(IdComprobante, IdDocumentoRel);
            }
            catch (Exception ex)
            {
                HandlException(ex);
            }
            finally { DataServices.CloseConnection(this.Connection); }
        }
    }
}

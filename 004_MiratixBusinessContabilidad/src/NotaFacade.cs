/*
 * Facade over NotaService that adds, removes and lists the comprobantes related to a nota. The
 * write operations validate the session and open a connection. They run the service call in a
 * transaction from DataServices.BeginTransaction and commit it; on failure they roll back before
 * handing the error to HandlException. The connection is closed in finally, and the listing runs
 * without a transaction. NextStep and Update defer to the base implementation, NextStep after its
 * own session check.
 */
using Miratix.Data;
using Miratix.Kernel.Business;
using Miratix.Kernel.Search;
using System;
using System.Collections.Generic;

namespace Miratix.Business.Contabilidad
{
    /// <summary>
    /// Provides the properties and methods for the NotaFacade class.
    /// </summary>
    public class NotaFacade : DocumentFacade<NotaInfo, NotaDetail, NotaService>
    {
        /// <summary>
        /// Passes the nota id with the comprobante's id, uuid, total, serie and folio to the
        /// service in one transaction, so a failure rolls back whatever the service wrote through
        /// it.
        /// </summary>
        public void AgregarComprobante(Guid sessionID, string idNota, string idComprobanteFiscal, string uuid, decimal total, string serie, long folio)
        {
            base.ValidateSession(sessionID);
            try
            {
                base.Connection = DataServices.OpenConnection();
                try
                {
                    base.Transaction = DataServices.BeginTransaction(base.Connection);
                    var service = new NotaService(sessionID, base.Connection, base.Transaction);

                    service.AgregarComprobante(idNota, idComprobanteFiscal, uuid, total, serie, folio);

                    base.Transaction.Commit();
                }
                catch (Exception)
                {
                    base.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(base.Connection);
            }
        }

        /// <summary>
        /// Removes a relation by its integer idNotaRelacion, not by nota or comprobante id, under
        /// the same commit-or-rollback pattern.
        /// </summary>
        public void EliminarComprobante(Guid sessionID, int idNotaRelacion)
        {
            base.ValidateSession(sessionID);
            try
            {
                base.Connection = DataServices.OpenConnection();
                try
                {
                    base.Transaction = DataServices.BeginTransaction(base.Connection);
                    var service = new NotaService(sessionID, base.Connection, base.Transaction);

                    service.EliminarComprobante(idNotaRelacion);

                    base.Transaction.Commit();
                }
                catch (Exception)
                {
                    base.Transaction.Rollback();
                    throw;
                }
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(base.Connection);
            }
        }

        /// <summary>
        /// Returns the service's relations for the nota; list stays null if an error reaches
        /// HandlException and it returns without throwing.
        /// </summary>
        public List<NotaRelaciones> ListarComprobantes(Guid sessionID, string idNota)
        {
            base.ValidateSession(sessionID);
            List<NotaRelaciones> list = null;
            try
            {
                base.Connection = DataServices.OpenConnection();
                var service = new NotaService(sessionID, base.Connection);

                list = service.ListarComprobantes(idNota);
            }
            catch (Exception ex)
            {
                base.HandlException(ex);
            }
            finally
            {
                DataServices.CloseConnection(base.Connection);
            }
            return list;
        }

        /// <summary>
        /// Validates the session here before delegating; the base call receives the same sessionID
        /// and arguments.
        /// </summary>
        public override void NextStep<TData>(Guid sessionID, string documentID, int idWorkflowStep, TData data)
        {
            base.ValidateSession(sessionID);
            base.NextStep<TData>(sessionID, documentID, idWorkflowStep, data);
        }

        /// <summary>
        /// Initializes a new instance of the NotaFacade class.
        /// </summary>
        public NotaFacade()
            : base(new NotaService())
        { }

        /// <summary>
        /// The override adds no behaviour and returns the base Update result unchanged.
        /// </summary>
        public override NotaInfo Update(Guid sessionID, NotaInfo docInfo)
        {

            return base.Update(sessionID, docInfo);
        }
    }
}

/*
 * Handles cancellation requests for fiscal vouchers as workflow documents. CancelarComprobante
 * builds a request from an existing voucher, saves it with Update and advances it with NextStep.
 * EvaluarProceso moves an existing request to AUTORIZAR or RECHAZAR based on the voucher's
 * cancellation status. ApplyActivity reacts to activity tags by checking and cancelling the
 * related vouchers, running the ComprobanteCancel procedure and broadcasting a notification. Every
 * service it creates receives this instance's connection and transaction, and failures other than
 * BusinessException are wrapped in a BusinessException that names the operation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Miratix.Kernel.Business;
using Miratix.Data;

namespace Miratix.Business.Contabilidad
{
    public class ComprobanteCancelacionService : DocumentService<ComprobanteCancelacionInfo, ComprobanteCancelacionDetail>
    {
        #region Metodos Publicos

        public void EvaluarProceso(string idComprobanteCancelacion)
        {
            try
            {
                ComprobanteCancelacionInfo cancelacion = this.GetDetail(idComprobanteCancelacion);
                ComprobanteFiscalService svcComprobante = new ComprobanteFiscalService(this.Session.SessionID, this.Connection, this.Transaction);
                // A cancellation still in process is an error: the request stays at its current
                // step and a BusinessException is thrown. Otherwise CanceladoSAT decides the step,
                // with true giving AUTORIZAR and false giving RECHAZAR.
                bool enProceso = svcComprobante.CancelacionEnProceso(cancelacion.IdComprobante, false);
                if (!enProceso)
                {
                    bool cancelado = svcComprobante.CanceladoSAT(cancelacion.IdComprobante, true);
                    this.NextStep(cancelacion.Identity, cancelado ? "AUTORIZAR" : "RECHAZAR");
                }
                else
                {
                    throw new BusinessException("Estatus de cancelación En proceso");
                }
            }
            catch (BusinessException ex)
            {
                // A BusinessException passes through unchanged in type, so callers see its own
                // message instead of the generic wrapper below.
                throw ex;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped with the request id in the message, and the
                // original is kept as the inner exception.
                throw new BusinessException("Error al evaluar el proceso de cancelación de la solicitud " + idComprobanteCancelacion, ex);
            }
        }

        public ComprobanteCancelacionInfo CancelarComprobante(string idComprobante, string idReferencia, DateTime fechaReferencia)
        {
            try
            {
                ComprobanteFiscalService svcComprobante = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
                ComprobanteFiscalInfo comprobante = svcComprobante.GetDetail(idComprobante);

                // The request is created and saved through a second service instance that shares
                // the same connection and transaction. The instance returned by Update is the one
                // later steps use and the one returned to the caller.
                ComprobanteCancelacionService svcCancelacion = new ComprobanteCancelacionService(this.SessionID, this.Connection, this.Transaction);
                ComprobanteCancelacionInfo cancelacion = svcCancelacion.Create();
                cancelacion.IdComprobante = comprobante.Identity;
                cancelacion.FechaComprobante = comprobante.FechaSys;
                cancelacion.IdDocumento = comprobante.IdDocumento;
                cancelacion.FechaDocumento = comprobante.FechaDocumento;
                string rfcPrueba = Kernel.Server.Configuration.GetValue("Configuracion/Contabilidad/Certificado", "RfcPrueba");
                // When the issuer RFC equals the test RFC from configuration, acceptance is never
                // required. Otherwise it is required exactly when EsCancelableSinAceptacion
                // returns false.
                cancelacion.RequiereAceptacion = comprobante.Emisor.RFC != rfcPrueba ? !svcComprobante.EsCancelableSinAceptacion(comprobante.Identity, false) : false;
                cancelacion.IdSucursal = comprobante.IdSucursal;
                cancelacion = svcCancelacion.Update(cancelacion);
                // APLICAR always runs first. Requests that need no acceptance move on to AUTORIZAR
                // at once, and the rest stay after APLICAR.
                svcCancelacion.NextStep(cancelacion.Identity, "APLICAR");
                if (!cancelacion.RequiereAceptacion)
                    svcCancelacion.NextStep(cancelacion.Identity, "AUTORIZAR");
                return cancelacion;
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al registrar la cancelación del comprobante", ex);
            }
        }

        public bool ComprobanteEnProceso(string idComprobante)
        {
            try
            {
                FunctionSQL query = new FunctionSQL("Accounting",
                    "fxComprobantesCancelacionesExist", Connection, Transaction);
                query.Parameters.Add("@IdComprobante", DbType.String).Value = idComprobante;
                // The function result is cast straight to bool, so a result that is not a boolean
                // makes the cast throw, and that error is wrapped below.
                return (bool)query.GetScalar();
            }
            catch (BusinessException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al consultar el comprobante", ex);
            }
        }
        #endregion

        #region Constructors

        public ComprobanteCancelacionService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Accounting", "ComprobantesCancelaciones", "ComprobantesCancelacionesDet", "ACCOUNTING_CANCELACION", "IdComprobanteCancelacion", sessionID)
        {
            // Connection and transaction are assigned only after the base constructor has run.
            this.Connection = connection;
            this.Transaction = transaction;
        }

        public ComprobanteCancelacionService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        /// <summary>
        /// These overloads chain to the full constructor, passing null for a missing connection or
        /// transaction. The internal one also passes Guid.Empty as the session id.
        /// </summary>
        public ComprobanteCancelacionService(Guid sessionID)
            : this(sessionID, null)
        { }

        internal ComprobanteCancelacionService()
            : this(Guid.Empty)
        { }
        #endregion

        #region ICollectionService

        public override ComprobanteCancelacionInfo Create()
        {
            return new ComprobanteCancelacionInfo();
        }

        public override ComprobanteCancelacionInfo GetDetail(string documentId)
        {
            ComprobanteCancelacionInfo comprobanteCancelacion = base.GetDetail(documentId);
            // Header columns are read from DocInfo only after base.GetDetail has run.
            // FechaDocumento may be NULL and then keeps its default, but a NULL in
            // FechaComprobante or RequiereAceptacion makes the cast throw InvalidCastException.
            comprobanteCancelacion.IdComprobante = DocInfo["IdComprobante"].ToString();
            comprobanteCancelacion.FechaComprobante = (DateTime)DocInfo["FechaComprobante"];
            comprobanteCancelacion.IdDocumento = DocInfo["IdDocumento"].ToString();
            if (DocInfo["FechaDocumento"] != DBNull.Value)
                comprobanteCancelacion.FechaDocumento = (DateTime)DocInfo["FechaDocumento"];
            comprobanteCancelacion.RequiereAceptacion = (bool)DocInfo["RequiereAceptacion"];
            return comprobanteCancelacion;
        }

        public override ComprobanteCancelacionInfo Update(ComprobanteCancelacionInfo comprobanteCancelacion)
        {
            // Extra parameters are added to SPUpdate before base.Update, so that call has to come
            // last.
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = comprobanteCancelacion.FechaAfectacion;
            SPUpdate.Parameters.Add("@IdComprobante", DbType.String).Value = comprobanteCancelacion.IdComprobante;
            SPUpdate.Parameters.Add("@FechaComprobante", DbType.DateTimeOffset).Value = comprobanteCancelacion.FechaComprobante;
            SPUpdate.Parameters.Add("@IdDocumento", DbType.String).Value = comprobanteCancelacion.IdDocumento;
            // Any year up to 1900 is stored as NULL, including year 1 of an unset DateTime, and
            // GetDetail then reads it back as the default value.
            if (comprobanteCancelacion.FechaDocumento.Year > 1900)
                SPUpdate.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = comprobanteCancelacion.FechaDocumento;
            else
                SPUpdate.Parameters.Add("@FechaDocumento", DbType.DateTime).Value = DBNull.Value;
            SPUpdate.Parameters.Add("@RequiereAceptacion", DbType.Boolean).Value = comprobanteCancelacion.RequiereAceptacion;
            return base.Update(comprobanteCancelacion);
        }

        #endregion

        #region Internal/SubService/SubClass

        public override ComprobanteCancelacionDetail CreateDetail()
        {
            return new ComprobanteCancelacionDetail();
        }

        protected override void UpdateDetail(ComprobanteCancelacionInfo document, ComprobanteCancelacionDetail docDetail)
        {
            //Actualiza los items del comprobante
            StoredProcedure spUpdateDet = new StoredProcedure("Accounting", "ComprobantesCancelacionesDetUPD", Connection, Transaction);
            // Executes ComprobantesCancelacionesDetUPD for the given detail with its voucher id,
            // voucher date, UUID and QR string.
            spUpdateDet.Parameters.Add("@IdComprobante", DbType.String).Value = docDetail.IdComprobante;
            spUpdateDet.Parameters.Add("@FechaComprobante", DbType.DateTime).Value = docDetail.FechaComprobante;
            spUpdateDet.Parameters.Add("@UUID", DbType.String).Value = docDetail.UUID;
            spUpdateDet.Parameters.Add("@QrString", DbType.String).Value = docDetail.QrString;
            spUpdateDet.Execute();
        }

        protected override void ApplyActivity(ComprobanteCancelacionInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            // CANCELAR_SAT checks every detail before cancelling any, so one detail that needs
            // acceptance aborts the activity before any cancellation is made.
            if (activity.Tag == "CANCELAR_SAT")
            {
                ComprobanteFiscalService svcComprobante = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
                foreach (ComprobanteCancelacionDetail comprobante in document.Details)
                {
                    // Details with a voucher id are checked by that id; those with a blank id are
                    // checked through their QR string and reported by UUID. A null IdComprobante
                    // makes Trim throw NullReferenceException.
                    if (!String.IsNullOrEmpty(comprobante.IdComprobante.Trim()))
                    {
                        if (!svcComprobante.EsCancelableSinAceptacion(comprobante.IdComprobante, true))
                            throw new BusinessException("El comprobante fiscal " + comprobante.IdComprobante + " requiere autorización de cancelación");
                    }
                    else
                    {
                        if (!svcComprobante.EsCancelableSinAceptacion(null, false, comprobante.QrString))
                            throw new BusinessException("El comprobante fiscal " + comprobante.UUID + " requiere autorización de cancelación");
                    }
                }

                //Procede a cancelar los comprobantes
                foreach (ComprobanteCancelacionDetail comprobante in document.Details)
                {
                    // Details are cancelled in order, and the request's own voucher is cancelled
                    // last.
                    svcComprobante.Cancelar(comprobante.IdComprobante, false);
                }
                svcComprobante.Cancelar(document.IdComprobante, false);
            }
            else if (activity.Tag == "CANCELAR_RECHAZAR")
            {
                // A rejection needs no work in this method.
                return;
            }
            else if (activity.Tag == "CANCELAR_COMPROBANTE")
            {
                ComprobanteFiscalService svcComprobante = new ComprobanteFiscalService(this.SessionID, this.Connection, this.Transaction);
                // CANCELAR_COMPROBANTE first requires CanceladoSAT to be true for each detail,
                // again by id or by QR string, and throws on the first one that is not.
                foreach (ComprobanteCancelacionDetail comprobante in document.Details)
                {
                    if (!string.IsNullOrEmpty(comprobante.IdComprobante.Trim()))
                    {
                        if (!svcComprobante.CanceladoSAT(comprobante.IdComprobante, true))
                            throw new BusinessException("El comprobante fiscal " + comprobante.IdComprobante + " aun no ha sido cancelado");
                    }
                    else
                    {
                        if (!svcComprobante.CanceladoSAT(null, false, comprobante.QrString))
                            throw new BusinessException("El comprobante fiscal " + comprobante.UUID + " aun no ha sido cancelado");
                    }
                }

                // Only after every detail passes does it run ComprobanteCancel with an empty
                // Acuse, deactivate the voucher id and broadcast. A failure in any of these steps
                // prevents the later ones.
                StoredProcedure spCancelInvoice = new StoredProcedure("Accounting",
                        "ComprobanteCancel", Connection, Transaction);
                spCancelInvoice.Parameters.Add("@IdComprobante", DbType.String).Value = document.IdComprobante;
                spCancelInvoice.Parameters.Add("@Acuse", DbType.String).Value = string.Empty;
                spCancelInvoice.Execute();
                this.Deactivate(document.IdComprobante);

                //Compoesicion de mensaje de Serializacion.
                Dictionary<string, string> datosNotificacion = new Dictionary<string, string>();

                datosNotificacion.Add("activity", "COMPROBANTE_CANCELADO");
                datosNotificacion.Add("documento", document.IdDocumento);
                datosNotificacion.Add("comprobante", document.IdComprobante);

                // The payload is a flat JSON object such as
                // {"activity":"COMPROBANTE_CANCELADO","documento":"D1","comprobante":"C1"}. It is
                // sent with this service's type and the CANCELACION_ACEPTADA action.
                var datos = Newtonsoft.Json.JsonConvert.SerializeObject(datosNotificacion);

                //Evento
                Kernel.Notification.Broadcast.HandleAction(this.GetType(), "CANCELACION_ACEPTADA", datos);
            }
        }

        protected override void CancelActivity(ComprobanteCancelacionInfo document, DocumentTypeInfo docType, Activity activity)
        {
             if (activity.Tag == "CANCELAR_SAT")
             {
             }
            else if (activity.Tag == "CANCELAR_RECHAZAR")
             {
                 return;
             }
            else if (activity.Tag == "CANCELAR_COMPROBANTE")
             { 
             }
        }
        #endregion
    }
}

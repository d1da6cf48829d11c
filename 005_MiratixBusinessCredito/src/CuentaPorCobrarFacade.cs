/*
 * Entry points for CuentaPorCobrar documents: listing pending billing, searching accounts,
 * invoicing selected accounts, editing addenda, stamping and emailing on workflow steps,
 * cancellation, regeneration, stamp checks and period closing. Each method validates the session
 * and opens a connection into the inherited Connection field. It builds a service bound to that
 * connection, and also to Transaction when it writes. The connection is closed in finally. Write
 * paths commit on success and roll back on error before the exception reaches HandlException.
 * Connection and Transaction are instance fields reassigned on every call, so helpers such as
 * Timbrar work on whatever the calling method last stored there.
 */
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Tracing;
using System;
using System.Collections.Generic;
namespace Miratix.Business.Credito
{
    public class CuentaPorCobrarFacade : DocumentFacade<CuentaPorCobrarInfo, CuentaPorCobrarDetail, CuentaPorCobrarService>
    {
        public CuentaPorCobrarFacade()
            : base(new CuentaPorCobrarService())
        {
        }
        /// <summary>
        /// Lista el consolidado de la facturación pendiente por deudor
        /// </summary>
        public System.Data.DataTable LoadFacturacionPendiente(Guid sessionID, int IdSucursal, string TipoActor, int IdActor, System.DateTime FechaIni, System.DateTime FechaFin)
        {
            ValidateSession(sessionID);
            System.Data.DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // This replaces the inherited Service set in the constructor with one bound to
                // this call's connection. The read runs without a transaction.
                Service = new CuentaPorCobrarService(sessionID, this.Connection);
                result = Service.LoadFacturacionPendiente(IdSucursal, TipoActor, IdActor, FechaIni, FechaFin);
            }
            catch (System.Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            // The result stays null if the query failed and HandlException did not throw.
            return result;
        }
        /// <summary>
        /// Genera la factura de las notas de remisión seleccionadas.
        /// </summary>
        /// <param name="sessionID">The current session ID.</param>
        /// <param name="IdCFDSerie">id Comprobante Serie</param>
        /// <param name="CodigoMetodoPago"> Forma de Pago</param>
        /// <param name="CuentaBanco">Datos de la cuenta del Banco</param> 
        /// <param name="IdSucursal">Id de la sucursal a facturar</param>
        /// <param name="IdContribuyente">Datos Fiscaes del Receptor</param>
        /// <param name="CuentasPorCobrarList">Cuentas por Cobrar a incluir en la factura</param>
        /// <returns>DataInfo</returns>
        public FacturaInfo GeneraFactura(System.Guid sessionID, int IdCFDSerie, string CodigoMetodoPago, string CuentaBanco, int IdSucursal, int IdContribuyente, List<string> CuentasPorCobrarList)
        {
            FacturaInfo result = null;
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    // Creating the invoice has its own transaction. Stamping happens later in a
                    // second one, so a stamping failure cannot undo the committed invoice.
                    this.Transaction = DataServices.BeginTransaction(this.Connection);
                    CuentaPorCobrarService service = new CuentaPorCobrarService(sessionID, this.Connection, this.Transaction);
                    result = service.GeneraFactura(IdCFDSerie, CodigoMetodoPago, CuentaBanco, IdSucursal, IdContribuyente, CuentasPorCobrarList);
                    this.Transaction.Commit();
                }
                catch (Exception exception)
                {
                    DataServices.RollbackTransaction(this.Transaction);
                    throw exception;
                }
            }
            catch (Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                try
                {
                    // Stamping is attempted only when the service returned an invoice. The
                    // connection is still open here because it is closed in the inner finally
                    // below.
                    if (result != null)
                        Timbrar(sessionID, result);
                }
                catch (Exception e)
                {
                    // A stamping failure is logged, not rethrown, so the caller still receives the
                    // invoice, possibly unstamped.
                    EventLog.WriteEntry("Problemas en Timbrando comprobante: " + result.ComprobanteFiscal.Identity + ". Cadena original: " + result.ComprobanteFiscal.CadenaOriginal + "-" + e.ToString(), EventLogType.Information);
                }
                finally
                {
                    DataServices.CloseConnection(this.Connection);
                }
            }

            return result;
        }

        /// <summary>
        /// Stamps the invoice's fiscal receipt in a fresh transaction on the connection the caller
        /// already opened, and replaces ComprobanteFiscal with the receipt the service returns. On
        /// failure it rolls back and writes a log entry, but only when tracing is enabled. It never
        /// rethrows and returns the same FacturaInfo instance it was given.
        /// </summary>
        private FacturaInfo Timbrar(Guid sessionID, FacturaInfo Factura)
        {
            try
            {
                this.Transaction = DataServices.BeginTransaction(this.Connection);
                ComprobanteFiscalService serviceComprobante = new ComprobanteFiscalService(sessionID, this.Connection, this.Transaction);
                Factura.ComprobanteFiscal = serviceComprobante.Timbrar(Factura.ComprobanteFiscal);
                this.Transaction.Commit();
            }
            catch (Exception exception)
            {
                DataServices.RollbackTransaction(this.Transaction);
                if (Miratix.Kernel.Server.TraceEnabled)
                    EventLog.WriteEntry("Problemas en Timbrando comprobante: " + Factura.ComprobanteFiscal.Identity + ". Cadena original: " + Factura.ComprobanteFiscal.CadenaOriginal + "-" + exception.ToString(), EventLogType.Information);
            }
            return Factura;
        }

        /// <summary>
        /// Buscar cuentas por cobrar pendientes por facturar
        /// </summary>
        public List<CuentaPorCobrarItem> SearchCuentasPorCobrar(Guid sessionID, int idBranch, string keyword, int idDeudor, int idGrupoDeudor)
        {
            ValidateSession(sessionID);

            List<CuentaPorCobrarItem> result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // This is a read with no transaction. Branch, keyword, debtor and debtor group are
                // passed straight to the service.
                CuentaPorCobrarService service = new CuentaPorCobrarService(sessionID, this.Connection);
                result = service.SearchCuentasPorCobrar(idBranch, keyword, idDeudor, idGrupoDeudor);
            }
            catch (Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }

        public System.Data.DataTable ModificarAddenda(Guid sessionID, string IdCuentaPorCobrar, string OrdenCompra, System.DateTime FechaOrdenCompra, string NumRemision, System.DateTime FechaRemisicion, System.DateTime FechaEntrega)
        {
            // The result starts as an empty table rather than null, so if the update fails and no
            // exception escapes, the caller gets an empty table.
            System.Data.DataTable result = new System.Data.DataTable();
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    CuentaPorCobrarService service = new CuentaPorCobrarService(sessionID, this.Connection, this.Transaction);
                    result = service.ModificarAddenda(IdCuentaPorCobrar, OrdenCompra, FechaOrdenCompra, NumRemision, FechaRemisicion, FechaEntrega);

                    this.Transaction.Commit();
                }
                catch (Exception exception)
                {
                    HandlException(exception);
                    this.Transaction.Rollback();
                }
            }
            catch (Exception exception)
            {
                // This catches a failure to open the connection, plus anything thrown from the
                // inner handler.
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }


        /// <summary>
        /// Lets the base facade advance the workflow first. Then, on a separate connection and
        /// transaction, it stamps and emails the fiscal receipt when the target step carries an
        /// INVOICE activity.
        /// </summary>
        public override void NextStep<TData>(Guid sessionID, string documentID, int idWorkflowStep, TData data)
        {
            ValidateSession(sessionID);
            // The base step runs before the connection below is opened, so its work is not inside
            // the transaction begun later in this method.
            base.NextStep<TData>(sessionID, documentID, idWorkflowStep, data);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    // The document type comes from the document ID itself. Together with the step
                    // ID, it selects the workflow step definition whose activities are checked
                    // below.
                    int documentTypeID = DocumentInfo<CuentaPorCobrarDetail>.GetDocumentType(documentID);

                    DocumentTypeService documentTypeService = new DocumentTypeService(sessionID, this.Connection, this.Transaction);
                    WorkflowStep workflowStep = documentTypeService.LoadStep(documentTypeID, idWorkflowStep);

                    this.Transaction = DataServices.BeginTransaction(this.Connection);

                    //Aplica timbrar factura
                    if (workflowStep.Activities.Find(a => a.Tag == "INVOICE") != null)
                    {
                        CuentaPorCobrarService service = new CuentaPorCobrarService(sessionID, this.Connection, this.Transaction);
                        // The receivable's IdComprobanteTit identifies the fiscal receipt that is
                        // loaded and then stamped through FacturaService.
                        CuentaPorCobrarInfo Cobranza = service.GetDetail(documentID);

                        ComprobanteFiscalService ComprobanteFiscalService = new ComprobanteFiscalService(sessionID, this.Connection, this.Transaction);
                        
                        ComprobanteFiscalInfo Comprobante = ComprobanteFiscalService.GetDetail(Cobranza.IdComprobanteTit);

                        FacturaService ComprobantePagoService = new FacturaService(sessionID, this.Connection, this.Transaction);
                        ComprobantePagoService.Timbrar(Comprobante);
                        
                        //Enviar correo                        

                        var Deudor = new DeudorService(sessionID, this.Connection, this.Transaction);
                        DeudorInfo deudorinfo = Deudor.GetDetailFromCache(Cobranza.IdDeudor);
                        var correo = "";
                        // The debtor's mail entries are matched by receipt type. With no match,
                        // correo stays empty and no email is sent.
                        var Mail = deudorinfo.ComprobantesCorreos.Find(item => item.ComprobanteTipoID == Comprobante.TipoComprobante);
                        if (Mail != null)
                            correo = Mail.Correo; 

                        if (correo != string.Empty)
                            ComprobanteFiscalService.Enviar(Comprobante.Identity, correo, "PDF con representación impresa y XML del comprobante fiscal: " + Comprobante.TimbreFiscal.UUID);
                    }

                    // This commits even when the step had no INVOICE activity; in that case the
                    // transaction holds no work from this method.
                    this.Transaction.Commit();
                }
                catch (Exception exception)
                {
                    DataServices.RollbackTransaction(this.Transaction);
                    throw exception;
                }
            }
            catch (Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
        }

        public string RequerirCancelacion(Guid sessionID, string idCuentaPorCobrar)
        {
            ValidateSession(sessionID);

            string result = string.Empty;

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    CuentaPorCobrarService service = new CuentaPorCobrarService(sessionID, this.Connection, this.Transaction);
                    // Returns the text the service produces for the cancellation request. It stays
                    // empty if the request fails and HandlException does not throw.
                    result = service.RequerirCancelacion(idCuentaPorCobrar);

                    this.Transaction.Commit();
                }
                catch (Exception exception)
                {
                    this.Transaction.Rollback();
                    throw exception;
                }
            }
            catch (Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return result;
        }

        public void RegenerarFactura(Guid sessionID, string idCuentaPorCobrar)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                // Declared outside the transaction block because the stamping step after the
                // commit needs the regenerated invoice.
                FacturaInfo Factura = null;
                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    //Cancelar  la cadena original, borrar la cadena original
                    CuentaPorCobrarService CuentaCobrarService = new CuentaPorCobrarService(sessionID, this.Connection, this.Transaction);                    
                    CuentaPorCobrarInfo CuentaCobrar = CuentaCobrarService.GetDetail(idCuentaPorCobrar);

                    Factura = CuentaCobrarService.RegenerarFactura(CuentaCobrar);

                    this.Transaction.Commit();
                }
                catch (BusinessException exception)
                {
                    // Only a BusinessException takes this explicit rollback; any other exception
                    // goes straight to the outer handler.
                    this.Transaction.Rollback();
                    throw exception;
                }

                //Generar y Timbrar PDF 
                FacturaService FacturaService = new FacturaService(sessionID, this.Connection);
                // Stamping runs after the commit, on a service with no transaction, and identifies
                // the receipt by its Identity.
                FacturaService.Timbrar(Factura.ComprobanteFiscal.Identity);
            }
            catch (Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

        }
        /// <summary>
        /// Returns true only if every listed receivable reports a stamped receipt, and stops at the
        /// first one that does not. An empty array yields true. The incoming session ID is replaced
        /// with the system session before validation.
        /// </summary>
        public bool VerificarComprobantetimbrado(Guid sessionID, string[] CuentasPorCobrar)
        {
            sessionID = Sessions.GetSystemSession().SessionID;
            bool Result = true;
            ValidateSession(sessionID);
            try
            {
                this.Connection = DataServices.OpenConnection();

                foreach (string IdCuentaPorCobrar in CuentasPorCobrar)
                {
                    CuentaPorCobrarService service = new CuentaPorCobrarService(sessionID, this.Connection);
                    bool Timbrado = service.VerificaComprobanteTimbrado(IdCuentaPorCobrar);
                    if (!Timbrado)
                    {
                        Result = false;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return Result;
        }

        /// <summary>
        /// Runs the service's CierreCreditos for one branch inside a single transaction. On any
        /// error it rolls back the whole transaction before HandlException sees the error.
        /// </summary>
        public void CierreCreditos(System.Guid sessionID, int IdSucursal)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Transaction = this.Connection.BeginTransaction();



                CuentaPorCobrarService service = new CuentaPorCobrarService(sessionID, this.Connection, this.Transaction);

                service.CierreCreditos(IdSucursal);

                this.Transaction.Commit();
            }
            catch (Exception exception)
            {
                this.Transaction.Rollback();

                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            
        }

        /// <summary>
        /// Calls the service's FotografiaEstadoCuenta for the given date inside a single
        /// transaction. It handles errors the same way as CierreCreditos: roll back first, then
        /// report.
        /// </summary>
        public void FotografiaEstadoCuenta(System.Guid sessionID, DateTime Fecha)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                this.Transaction = this.Connection.BeginTransaction();



                CuentaPorCobrarService service = new CuentaPorCobrarService(sessionID, this.Connection, this.Transaction);

                service.FotografiaEstadoCuenta(Fecha);

                this.Transaction.Commit();
            }
            catch (Exception exception)
            {
                this.Transaction.Rollback();

                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

        }
    }
}

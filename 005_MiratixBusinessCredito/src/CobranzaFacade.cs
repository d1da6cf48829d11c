/*
 * Exposes collection operations keyed by a session ID: each public method other than the
 * constructor validates the session, stores a new connection in the inherited Connection field,
 * and builds CobranzaService or related services bound to it. Write paths also store a transaction
 * in the Transaction field and commit or roll it back themselves. Every method closes the
 * connection in a finally block and passes errors to HandlException, so callers get null or false
 * when that handler returns. NextStep, Sustituir and GenerarComprobantePagoFiscalSinCondiciones
 * call Timbrar on a payment receipt. Reprocesar and PorRedondeo are batch loops that use one
 * transaction per row.
 */
using Miratix.Business.Contabilidad;
using Miratix.Data;
using Miratix.Kernel.Business;
using static Miratix.Kernel.Server;
using Miratix.Kernel.Security;
using Miratix.Kernel.Tracing;
using System;
using System.Linq;
namespace Miratix.Business.Credito
{
    /// <summary>
    /// Document facade over CobranzaInfo headers and CobranzaDetail lines; the Connection and
    /// Transaction fields it writes are reassigned by every call, so their values only describe the
    /// call in progress.
    /// </summary>
    public class CobranzaFacade : DocumentFacade<CobranzaInfo, CobranzaDetail, Business.Credito.CobranzaService>
    {
        /// <summary>
        /// The service handed to the base is created without a session or connection; the methods
        /// below create their own services bound to the session and the connection they open.
        /// </summary>
        public CobranzaFacade()
            : base(new CobranzaService())
        {
        }

        /// <summary>
        /// Carga las cuentas por cobrar a aplicar filtrando por IdGrupoDeudor
        /// </summary>
        /// <param name="sessionID">The current session ID.</param>
        /// <param name="FechaIni">Rango de fecha CxC inicio</param>
        /// <param name="FechaFin">Rango de fecha CxC fin</param>
        /// <param name="IdGrupoDeudor">IdGrupoDeudor</param>
        /// <param name="FechaFiltro">F = FechaaCxc, D = FechaVencimiento</param>
        /// <returns></returns>
        public System.Data.DataTable LoadCxCbyIdGrupoDeudor(Guid sessionID, System.DateTime FechaIni, System.DateTime FechaFin, int IdGrupoDeudor, string FechaFiltro)
        {
            // Validation runs before the try, so an invalid session is not routed through
            // HandlException or the finally block.
            ValidateSession(sessionID);
            System.Data.DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                // The service is typed as IService and cast back to CobranzaService on the next
                // line to reach the query method; the cast cannot fail because the object was just
                // created as that type.
                Miratix.Kernel.IService service = new CobranzaService(sessionID, this.Connection);
                result = ((CobranzaService)(service)).LoadCxCbyIdGrupoDeudor(FechaIni, FechaFin, IdGrupoDeudor, FechaFiltro);
            }
            catch (System.Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            // Stays null when the query throws and HandlException returns instead of rethrowing.
            return result;
        }

        /// <summary>
        /// Same flow as LoadCxCbyIdGrupoDeudor, but the service filters by a single debtor ID
        /// instead of a debtor group.
        /// </summary>
        public System.Data.DataTable LoadCxCbyIdDeudor(Guid sessionID, System.DateTime FechaIni, System.DateTime FechaFin, int IdDeudor, string FechaFiltro)
        {
            ValidateSession(sessionID);
            System.Data.DataTable result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                Miratix.Kernel.IService service = new CobranzaService(sessionID, this.Connection);
                result = ((CobranzaService)(service)).LoadCxCbyIdDeudor(FechaIni, FechaFin, IdDeudor, FechaFiltro);
            }
            catch (System.Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }

        /// <summary>
        /// Carga las cuentas por cobrar a aplicar filtrando por RFC de Deudor y Grupo Deudores
        /// </summary>
        /// <param name="sessionID">The current session ID.</param>
        /// <param name="FechaIni">Rango de fecha CxC inicio</param>
        /// <param name="FechaFin">Rango de fecha CxC fin</param>
        /// <param name="RFC">RFC de Deudor o Grupo Deudor</param>
        /// <returns></returns>
        public System.Data.DataTable LoadCxCbyRFC(Guid sessionID, System.DateTime FechaIni, System.DateTime FechaFin, string RFC)
        {
            ValidateSession(sessionID);
            System.Data.DataTable result = null;

            try
            {
                // No transaction is started here; the query runs directly on the connection.
                this.Connection = DataServices.OpenConnection();

                Miratix.Kernel.IService service = new CobranzaService(sessionID, this.Connection);
                result = ((CobranzaService)(service)).LoadCxCbyRFC(FechaIni, FechaFin, RFC);
            }
            catch (System.Exception exception)
            {
                HandlException(exception);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return result;
        }
        /// <summary>
        /// Guarda detalle de Forma de pago
        /// </summary>
        /// <param name="sessionID">The current session ID.</param>
        /// <param name="IdCobranzaTit">Id de Cobranza Titulo</param>
        /// <param name="CobroformasPagoDetail">Info de Forma de pago y monto recibido</param>
        public bool saveFormaPagoDetail(Guid sessionID, string IdCobranzaTit, CobranzaFormaPagoDetail CobroformasPagoDetail)
        {
            ValidateSession(sessionID);
            bool Secces = false;

            Business.Credito.CobranzaService service = new CobranzaService(sessionID);
            try
            {
                this.Connection = Data.DataServices.OpenConnection();

                try
                {
                    this.Transaction = Data.DataServices.BeginTransaction(this.Connection);

                    service = new CobranzaService(sessionID, this.Connection, this.Transaction);
                    // The header is read before UpdateFormaPago, so the step check below uses the
                    // workflow step as it was before the payment detail was saved.
                    CobranzaInfo Cobranza = service.GetDetail(IdCobranzaTit);

                    service.UpdateFormaPago(IdCobranzaTit, CobroformasPagoDetail);

                    // Only a cobranza still at workflow step 0 is advanced, and it is advanced in
                    // the same transaction as the payment update, so both are committed or rolled
                    // back together.
                    if (Cobranza.CurrentStep.IdWorkflowStep == 0)
                        service.NextStep(IdCobranzaTit, Cobranza.CurrentStep.IdWorkflowStep);


                    this.Transaction.Commit();
                    Secces = true;
                }
                catch (Exception exception)
                {
                    // The inner catch undoes the partial update and rethrows, so the outer catch
                    // still reports the error and Secces stays false.
                    DataServices.RollbackTransaction(this.Transaction);
                    throw exception;
                }

            }
            catch (Exception e)
            {
                HandlException(e);
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }
            return Secces;
        }


        /// <summary>
        /// The base step change runs first, before this method opens its own connection; the extra
        /// activity work below applies only to the step identified by idWorkflowStep.
        /// </summary>
        public override void NextStep<TData>(Guid sessionID, string documentID, int idWorkflowStep, TData data)
        {
            ValidateSession(sessionID);
            base.NextStep<TData>(sessionID, documentID, idWorkflowStep, data);

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    // The document type is derived from the document ID alone and is used to look
                    // up the workflow step definition and its activities.
                    int documentTypeID = DocumentInfo<CuentaPorCobrarDetail>.GetDocumentType(documentID);

                    DocumentTypeService documentTypeService = new DocumentTypeService(sessionID, this.Connection, this.Transaction);
                    WorkflowStep workflowStep = documentTypeService.LoadStep(documentTypeID, idWorkflowStep);

                    // The transaction begins after the step is loaded, so all APPLY work below
                    // commits or rolls back as one unit.
                    this.Transaction = DataServices.BeginTransaction(this.Connection);

                    foreach (Activity activity in workflowStep.Activities)
                    {
                        // Only activities tagged "APPLY" trigger receipt stamping and mailing; any
                        // other tag is skipped.
                        if (activity.Tag == "APPLY")
                        {
                            CobranzaService service = new CobranzaService(sessionID, this.Connection, this.Transaction);
                            CobranzaInfo cobranza = service.GetDetail(documentID);

                            Miratix.Business.Credito.CobroTipoService cobroTipoService = new CobroTipoService(sessionID, this.Connection, this.Transaction);
                            CobroTipoInfo cobroTipoInfo = cobroTipoService.GetDetailFromCache(cobranza.IdCobroTipo);

                            // The cobro type read from cache decides whether a payment receipt
                            // exists to stamp; when ComprobantePago is false nothing further
                            // happens for this activity.
                            if (cobroTipoInfo.ComprobantePago)
                            {
                                ComprobantePagoService comprobantePagoService = new ComprobantePagoService(sessionID, this.Connection, this.Transaction);
                                ComprobantePagoInfo ComprobantePago = comprobantePagoService.GetDetail(cobranza.IdComprobantePago);
                                // Stamping happens before mailing because the message body reads
                                // ComprobantePago.ComprobanteBase.TimbreFiscal.UUID;
                                // ComprobantePago itself was loaded before this call.
                                comprobantePagoService.Timbrar(cobranza.IdComprobantePago);

                                //LOS ENVIOS SE HACEN POR CUENTAS DE COBRAR DE DISTINTOS DEUDORES
                                //ENVIARLOS POR CORREO A CADA DEUDOR QUE TENGA UN TIPO DE COMPROBANTE LIGADO
                                cobranza.Details.Select(CXC => new { CXC.IdDeudor }).Distinct().ToList().ForEach(CXC =>
                                {
                                    var Deudor = new DeudorService(sessionID, this.Connection, this.Transaction);
                                    DeudorInfo deudorinfo = Deudor.GetDetailFromCache(CXC.IdDeudor);
                                    // A debtor gets mail only if one of its ComprobantesCorreos
                                    // entries has a ComprobanteTipoID equal to the receipt's
                                    // TipoComprobante; otherwise Find returns null and the debtor
                                    // is skipped.
                                    var ComprobanteCorreo = deudorinfo.ComprobantesCorreos.Find(item => item.ComprobanteTipoID == ComprobantePago.ComprobanteBase.TipoComprobante);
                                    if (ComprobanteCorreo != null)
                                    {
                                        var ComprobanteFiscal = new ComprobanteFiscalService(sessionID, this.Connection, this.Transaction);
                                        // An entry whose Correo equals string.Empty is skipped,
                                        // even though its receipt type matches.
                                        if (ComprobanteCorreo.Correo != string.Empty)
                                            ComprobanteFiscal.Enviar(ComprobantePago.IdComprobanteFiscal, ComprobanteCorreo.Correo, "PDF con representación impresa y XML del comprobante de pago fiscal: " + ComprobantePago.ComprobanteBase.TimbreFiscal.UUID);
                                    }
                                });

                            }
                        }
                    }

                    this.Transaction.Commit();
                }
                catch (Exception exception)
                {
                    // A failure during stamping or mailing rolls back the whole APPLY transaction
                    // and is rethrown to the outer handler; the base NextStep call made earlier is
                    // not part of this transaction.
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

        /// <summary>
        /// Read-only call with no transaction; returns null when generation throws and
        /// HandlException returns.
        /// </summary>
        public FileLink GenerarPdfComprobante(Guid sessionID, string idCobranza)
        {
            ValidateSession(sessionID);

            FileLink result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                Business.Credito.CobranzaService service = new CobranzaService(sessionID, this.Connection);
                result = service.GenerarPdfComprobante(idCobranza);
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

        /// <summary>
        /// Same pattern as GenerarPdfComprobante, but it returns a link to the receipt XML.
        /// </summary>
        public FileLink GetXmlComprobante(Guid sessionID, string idCobranza)
        {
            ValidateSession(sessionID);

            FileLink result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                Business.Credito.CobranzaService service = new CobranzaService(sessionID, this.Connection);
                result = service.GetXmlComprobante(idCobranza);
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
        /// <summary>
        /// Batch recalculation over every row that the query marks with Reprocesada=0; a failing
        /// row is rolled back and skipped, and the loop moves on.
        /// </summary>
        public void Reprocesar(Guid sessionID)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();
                // The join to dbo.Sucursales limits the batch to recalculation rows whose branch
                // exists in that table.
                SentenceSQL sqlCommand = new SentenceSQL("SELECT IdCobranzaTit, IdStatus, IdWorkflowStep,TotalOriginal FROM Credit.CobranzasTitRecalculos R JOIN dbo.Sucursales S ON S.idSucursal=R.IdSucursal  WHERE Reprocesada=0", this.Connection);
                // CommandTimeOut 0 removes the client-side time limit for this query.
                sqlCommand.CommandTimeOut = 0;
                System.Data.DataTable table = sqlCommand.GetTable();
                foreach (System.Data.DataRow row in table.Rows)
                {
                    try
                    {
                        this.Transaction = DataServices.BeginTransaction(this.Connection);
                        CobranzaService service = new CobranzaService(sessionID, this.Connection, this.Transaction);
                        CobranzaInfo Cobranza = service.Recalcular(row["IdCobranzaTit"].ToString(), true, (int)row["IdStatus"], (int)row["IdWorkflowStep"]);
                        // The recalculation is kept only when the new total equals TotalOriginal
                        // exactly; for example, 100.00 against 100.00 commits, while 100.01 rolls
                        // back, discarding the recalculation for that row.
                        if (Cobranza.Total == (decimal)row["TotalOriginal"])
                            this.Transaction.Commit();
                        else
                            this.Transaction.Rollback();

                    }
                    catch (Exception)
                    {
                        // Errors for a single row are swallowed after rollback, so one bad row
                        // does not stop the batch and is not reported.
                        DataServices.RollbackTransaction(this.Transaction);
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
        }

        /// <summary>
        /// Posts one balancing payment for each account receivable listed in the global temporary
        /// table ##AAA that still has a non-zero Saldo, with each account in its own transaction.
        /// </summary>
        public void PorRedondeo(Guid sessionID)
        {
            ValidateSession(sessionID);
            int FormaPago = 0;

            try
            {
                this.Connection = DataServices.OpenConnection();
                // The LEFT JOIN on EstadosCuenta adds each account's latest FechaMovimiento, but
                // only the CXC columns are read below; the query fails if ##AAA does not exist at
                // the time of the call.
                SentenceSQL sqlCommand = new SentenceSQL(" select EC.FechaMovimiento, CXC.IdCuentaPorCobrarTit,CXC.FechaSys, CXC.Saldo, CXC.FechaAfectacion, CXC.IdSucursal  from ##AAA A  JOIN Credit.CuentasPorCobrarTit CXC ON CXC.IdCuentaPorCobrarTit = A.CXC  LEFT JOIN(SELECT IdCuentaPorCobrarTit, FechaCuentaPorCobrar, MAX(FechaMovimiento) AS FechaMovimiento            FROM Credit.EstadosCuenta            GROUP BY IdCuentaPorCobrarTit, FechaCuentaPorCobrar  )EC ON EC.IdCuentaPorCobrarTit = CXC.IdCuentaPorCobrarTit AND EC.FechaCuentaPorCobrar = CXC.FechaSys  WHERE CXC.Saldo <> 0", this.Connection);
                sqlCommand.CommandTimeOut = 0;
                System.Data.DataTable table = sqlCommand.GetTable();
                foreach (System.Data.DataRow row in table.Rows)
                {
                    try
                    {
                        this.Transaction = DataServices.BeginTransaction(this.Connection);
                        CobranzaService service = new CobranzaService(sessionID, this.Connection, this.Transaction);
                        CobranzaInfo Cobranza = new CobranzaInfo()
                        {
                            IdCobroTipo = 30, //PPD
                            IdCaja = 7, // Credito y Cobrana  Caja Virtual
                            IdSucursal = 10, // Credito y Cobrana
                            CondicionesPago = "C", //Crédito
                            FechaAfectacion = (DateTimeOffset)row["FechaAfectacion"],
                            Observaciones = "Ajuste de saldos por redondeo en importación",


                            IdCuentaPorCobrarTit = row["IdCuentaPorCobrarTit"].ToString(),
                            FechaCuentaPorCobrar = (System.DateTime)row["FechaSys"],
                            ReferenciaAlf = "",
                            ReferenciaNum = 0
                        };
                        // The single detail line pays the account's full Saldo, for example 0.37,
                        // which is also the amount of the payment form below.
                        Cobranza.Details.Add(new CobranzaDetail()
                        {
                            IdCuentaPorCobrarTit = row["IdCuentaPorCobrarTit"].ToString(),
                            FechaCuentaPorCobrar = (DateTime)row["FechaSys"],
                            Importe = (decimal)row["Saldo"]
                        });
                        // Details[0] is the line added just above; it is flagged through SetAdded
                        // before the cobranza is passed to Update.
                        Cobranza.Details[0].SetAdded();

                        // The returned object replaces the local one so that later calls (Aplicar,
                        // Activate) use the instance returned by Update.
                        Cobranza = service.Update(Cobranza);


                        FormaPagoDetail Forma = new FormaPagoDetail();
                        Business.Credito.FormaPagoService Formaservice = new FormaPagoService(sessionID, this.Connection, this.Transaction);
                        if (FormaPago == 0)
                        {
                            // The call is passed Forma.FormaPago, and the next line reads its
                            // Identity, so the call is expected to fill that object in place.
                            Formaservice.GetDetail(1, "01", Forma.FormaPago, true);
                            FormaPago = Forma.FormaPago.Identity;
                        }

                        Forma.IdFormaPago = FormaPago;
                        Forma.Monto = (decimal)row["Saldo"];


                        Miratix.Business.Credito.CobranzaFormaPagoDetail CobranzaFormaPago = new CobranzaFormaPagoDetail();
                        CobranzaFormaPago.IdCaja = 7; //Cobranza
                        CobranzaFormaPago.FormaPagoDetail.Add(Forma);
                        // The payment is applied with the receivable's FechaAfectacion converted
                        // to UTC as its date, rather than the current time.
                        service.Aplicar(Cobranza, CobranzaFormaPago, ((DateTimeOffset)row["FechaAfectacion"]).UtcDateTime);

                        // Activation is the last step before commit, so a failure in Update,
                        // Aplicar or Activate leaves no trace of that row.
                        service.Activate(Cobranza.Identity);//Activar la cobranza
                        this.Transaction.Commit();
                    }
                    catch (Exception exception)
                    {
                        DataServices.RollbackTransaction(this.Transaction);
                        // Row failures go only to the console; the batch continues with the next
                        // row.
                        Console.Write(exception.ToString());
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
        }

        /// <summary>
        /// The caller's session is validated but the update runs under the system session ID, so
        /// base-level checks and records use the system session instead of the caller's.
        /// </summary>
        public override CobranzaInfo Update(Guid sessionID, CobranzaInfo docInfo)
        {
            ValidateSession(sessionID);
            SessionInfo SystemSession = Sessions.GetSystemSession();
            return base.Update(SystemSession.SessionID, docInfo);
        }


        /// <summary>
        /// Replaces the payment receipt of a cobranza: the substitution is committed first, then
        /// the new receipt is stamped outside that transaction.
        /// </summary>
        public void Sustituir(Guid sessionID, string IdCobranza)
        {
            ValidateSession(sessionID);

            try
            {
                this.Connection = DataServices.OpenConnection();

                ComprobantePagoInfo result = null;
                CobranzaInfo Cobranza = null;

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    CobranzaService service = new CobranzaService(sessionID, this.Connection, this.Transaction);

                    Cobranza = service.GetDetail(IdCobranza);

                    result = service.Sustituir(Cobranza);

                    this.Transaction.Commit();
                }
                catch (BusinessException exception)
                {
                    this.Transaction.Rollback();
                    throw exception;
                }

                // This service is built without a transaction, so Timbrar runs after the commit on
                // the bare connection, and a stamping failure does not undo the substitution.
                ComprobantePagoService ComprobantePagoService = new ComprobantePagoService(sessionID, this.Connection);
                ComprobantePagoService.Timbrar(result.Identity);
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
        /// Generates and stamps a fiscal payment receipt for an existing cobranza, returning false
        /// whenever any step throws and HandlException returns.
        /// </summary>
        public bool GenerarComprobantePagoFiscalSinCondiciones(Guid sessionID, string IdCobranza)
        {
            ValidateSession(sessionID);

            ComprobantePagoInfo result = null;

            try
            {
                this.Connection = DataServices.OpenConnection();

                try
                {
                    this.Transaction = this.Connection.BeginTransaction();

                    CobranzaService service = new CobranzaService(sessionID, this.Connection, this.Transaction);
                    CobranzaInfo Cobranza = service.GetDetail(IdCobranza);

                    SucursalService SucursalService = new SucursalService(sessionID, this.Connection, this.Transaction);
                    SucursalInfo Sucursal = SucursalService.GetDetailFromCache(Cobranza.IdSucursal);

                    // The cash-cut check on the cobranza's Caja runs before the receipt is
                    // generated, so a failed check leaves nothing to commit.
                    service.ValidarCorte(Cobranza.IdCaja);

                    Business.Credito.CajaService CajaService = new CajaService(sessionID, this.Connection, this.Transaction);
                    CajaInfo Caja = CajaService.GetDetailFromCache(Cobranza.IdCaja);

                    //Generar el comprobante de pago fiscal a timbrar
                    result = service.GenerarComprobantePagoFiscal(Caja.IdCFDSerie, Sucursal.IdCompany, Cobranza);

                    this.Transaction.Commit();
                }
                catch (BusinessException exception)
                {
                    this.Transaction.Rollback();
                    throw exception;
                }

                ComprobantePagoService ComprobantePagoService = new ComprobantePagoService(sessionID, this.Connection);
                // Stamping runs after the commit; if it throws, the generated receipt stays saved
                // and the method returns false.
                ComprobantePagoService.Timbrar(result.Identity);
            }
            catch (Exception exception)
            {
                HandlException(exception);
                return false;
            }
            finally
            {
                DataServices.CloseConnection(this.Connection);
            }

            return true;
        }
    }
}

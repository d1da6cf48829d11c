/*
 * Records treasury payments, where each payment has a header and lines that each pay part of one
 * payable (cuenta por pagar), and it also prints the checks for them. On save, Update first splits
 * each line's taxes in proportion to the amount paid, then hands the header fields to the base
 * update, writes each line through UpdateDetail and finally stores the header tax summary. The
 * APPLY activity credits each payable's account statement, assigns the folio and links the
 * contrarecibo; cancelling it posts the negated credit and unlinks. Other entry points list
 * pending payables, queue a check-printing batch or render check text. Every query and sub-service
 * here uses this service's Connection and Transaction, so nested work joins the same transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Miratix.Kernel.Business;
using Miratix.Data;
using Miratix.Business.Contabilidad;
using Miratix.Kernel.Printing;
using Miratix.Kernel.Common;
using Miratix.Kernel.General;
using static Miratix.Kernel.Server;
using System.Dynamic;

namespace Miratix.Business.Tesoreria
{
    /// <summary>
    /// Payment document service; the generic load, save and activity flow lives in DocumentService,
    /// and this class fills in the payment-specific hooks it overrides.
    /// </summary>
    public class PagoService : DocumentService<PagoInfo, PagoDetail>
    {

        public DataTable LiadCxPbyIdBeneficiario(DateTime fechaIni, DateTime fechaFin, int idBeneficiario, string fechaFiltro, int idDivisa, int idSucursal)
        {
            DataTable dtCxPResult = new DataTable();
            try
            {
                FunctionSQL sqlGetCxPbyId = new FunctionSQL("Treasury", "fxPagosPendientesByBeneficiario", this.Connection);
                // ToShortDateString drops the time of day, so the range covers whole days; the
                // text follows the current culture's short date format.
                sqlGetCxPbyId.Parameters.Add("@FechaIni", DbType.DateTime).Value = fechaIni.ToShortDateString();
                sqlGetCxPbyId.Parameters.Add("@FechaFin", DbType.DateTime).Value = fechaFin.ToShortDateString();
                sqlGetCxPbyId.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = idBeneficiario;
                sqlGetCxPbyId.Parameters.Add("@TipoConsulta", DbType.String).Value = fechaFiltro;
                sqlGetCxPbyId.Parameters.Add("@IdDivisa", DbType.String).Value = idDivisa;
                sqlGetCxPbyId.Parameters.Add("@IdSucursal", DbType.Int32).Value = idSucursal;
                dtCxPResult = sqlGetCxPbyId.GetTable();

            }
            catch (Exception ex)
            {
                throw new BusinessException("Problemas al cargar las CxP", ex);
            }
            return dtCxPResult;
        }

        /// <summary>
        /// Loads the print rows for one payment from fxPagoChequePrint inside the current
        /// transaction. A payment can yield several rows, and TextoCheques turns each row into its
        /// own Cheque entry.
        /// </summary>
        private DataTable getDatosCheque(string idPago)
        {
            DataTable dtResult = new DataTable();
            try
            {
                FunctionSQL sqlDatosCheque = new FunctionSQL("Treasury", "fxPagoChequePrint", this.Connection, this.Transaction);
                sqlDatosCheque.Parameters.Add("@IdPago", DbType.String).Value = idPago;
                dtResult = sqlDatosCheque.GetTable();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al obtener datos pera el cheque del pago " + idPago, ex);
            }
            return dtResult;
        }
        /// <summary>
        /// Does not print anything. It queues a print batch of type TREASURY_IMPRESION_CHEQUES
        /// through LoteImpresionService and returns the batch record. The job parameters carry the
        /// company and branch of the session user plus the payment IDs in the order given.
        /// </summary>
        public LoteImpresionInfo LoteChequesGenerar(List<string> IdPagos)
        {
            ValidarPagosCheques(IdPagos);

            LoteImpresionService loteImpresionSvc = new LoteImpresionService(this.Session.SessionID, this.Connection, this.Transaction);

            JobImprimirCheques.Parameters parameters = new JobImprimirCheques.Parameters();
            parameters.IdEmpresa = this.Session.User.IdCompany;
            parameters.IdSucursal = this.Session.User.IdBranch;
            parameters.Referencia = "Generar lote de impresión de cheques";
            parameters.idPagos = IdPagos;

            return loteImpresionSvc.Create("TREASURY_IMPRESION_CHEQUES", parameters);
        }
        private void ValidarPagosCheques(List<string> IdPagos)
        {
        }

        /// <summary>
        /// Builds the printable check text for a set of payments. Every row of every payment
        /// becomes a Cheque whose fields are all strings, so amounts, accounts and totals reach the
        /// report as the text the database function produced. The check design comes from the
        /// checkbook's format record, and PrintEngine renders the collected rows against it as a
        /// single string.
        /// </summary>
        public string TextoCheques(List<string> idPagos) {
            List<Cheque> cheques = new List<Cheque>();
            int idChequera = 0;
            foreach (string idPago in idPagos) {
                DataTable dtResult = new DataTable();
                dtResult = this.getDatosCheque(idPago);
                foreach (DataRow row in dtResult.Rows) {
                    Cheque cheque = new Cheque();
                    cheque.IdPago = row["IdPago"].ToString();
                    cheque.Beneficiario = row["Beneficiario"].ToString();
                    cheque.Monto = row["Monto"].ToString();
                    cheque.MontoLetra = row["MontoLetra"].ToString();
                    cheque.FechaLetra = row["FechaLetra"].ToString();
                    cheque.FolioCheque = row["FolioCheque"].ToString();
                    cheque.LeyendaText = row["LeyendaText"].ToString();
                    cheque.FolioPoliza = row["FolioPoliza"].ToString();
                    cheque.Cuenta = row["Cuenta"].ToString();
                    cheque.SubCuenta = row["SubCuenta"].ToString();
                    cheque.SubSubCuenta = row["SubSubCuenta"].ToString();
                    cheque.ConceptoCuenta = row["ConceptoCuenta"].ToString();
                    cheque.Segmento = row["Segmento"].ToString();
                    cheque.Cargo = row["Cargo"].ToString();
                    cheque.Abono = row["Abono"].ToString();
                    cheque.Concepto = row["Concepto"].ToString();
                    cheque.TotalCargo = row["TotalCargo"].ToString();
                    cheque.TotalAbono = row["TotalAbono"].ToString();
                    // Overwritten on each row, so the last row read decides the checkbook, and
                    // with it the design used for every check in the call. If no rows come back it
                    // stays 0. A DBNull here makes the cast throw.
                    idChequera = (int)row["IdChequera"];

                    cheques.Add(cheque);
                }
            }
            // Resolution chain: checkbook → its IdFormato → format record → the design file, which
            // is loaded below.
            ChequeraService chequeraSvc = new ChequeraService(this.SessionID, this.Connection, Transaction);
            ChequeraInfo chequera = new ChequeraInfo();
            chequeraSvc.GetDetail(idChequera, chequera);
            FormatoService formatoSvc = new FormatoService(this.SessionID, this.Connection, Transaction);
            FormatoInfo formato = new FormatoInfo();
            formatoSvc.GetDetail(chequera.IdFormato, formato);
            Report report = new Report();
            // El diseño es el archivo del propio formato, en la ruta donde lo guardó el servidor de archivos.
            report.Load(FileServerPath.ToString() + "/" + formato.Archivo.FilePath);
            DataTable dtCheque = new DataTable();
            dtCheque = DataTableUtils.FromList(cheques);
            PrintEngine pe = new PrintEngine(report, dtCheque);
            string hasdReport = pe.GetReportString();
            return hasdReport;
        }

        /// <summary>
        /// Runs PagoSetFolio for the payment inside the current transaction. It is called only
        /// while applying the payment, after the payables are credited.
        /// </summary>
        private void setFolio(string idPago)
        {
            try
            {
                StoredProcedure sqlPagoSetFolio = new StoredProcedure("Treasury", "PagoSetFolio", this.Connection, this.Transaction);
                sqlPagoSetFolio.Parameters.Add("@IdPago", DbType.String).Value = idPago;

                sqlPagoSetFolio.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al establecer el folio.", ex);
            }
        }

        /// <summary>
        /// Links a contrarecibo to the payment through ContrareciboSetPago. It is called once per
        /// payment line during APPLY, with that line's IdContrareciboTit.
        /// </summary>
        private void setPagoContrarecibo(string idContrarecibo, string idPago)
        {
            try
            {
                StoredProcedure sqlContrareciboSetPago = new StoredProcedure("Treasury", "ContrareciboSetPago", this.Connection, this.Transaction);
                sqlContrareciboSetPago.Parameters.Add("@IdContrarecibo", DbType.String).Value = idContrarecibo;
                sqlContrareciboSetPago.Parameters.Add("@IdPago", DbType.String).Value = idPago;

                sqlContrareciboSetPago.Execute();
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al establecer el pago en el contrarecibo.", ex);
            }
        }

        /// <summary>
        /// Reverse of setPagoContrarecibo: it needs only the contrarecibo ID and is called once per
        /// line when APPLY is cancelled.
        /// </summary>
        private void unSetPagoContrarecibo(string idContrarecibo)
        {
            try
            {
                StoredProcedure sqlUnSetPagoContrarecibo = new StoredProcedure("Treasury", "ContrareciboUnSetPago"
                    , Connection, Transaction);
                sqlUnSetPagoContrarecibo.Parameters.Add("@IdContrarecibo", DbType.String).Value = idContrarecibo;

                sqlUnSetPagoContrarecibo.Execute();
            }
            catch(Exception ex)
            {
                throw new BusinessException("Error al establecer el pago en el contrarecibo.", ex);
            }
        }

        /// <summary>
        /// Passes the fixed names Treasury, Pagos, PagosDet, TREASURY_PAGO and IdPago to the base.
        /// Connection and Transaction are set only after the base constructor has run, so the base
        /// constructor cannot use them.
        /// </summary>
        public PagoService(Guid sessionID, IDbConnection connection, IDbTransaction transaction)
            : base("Treasury", "Pagos", "PagosDet", "TREASURY_PAGO", "IdPago", sessionID)
        {
            this.Connection = connection;
            this.Transaction = transaction;
        }
        /// <summary>
        /// Same as above with no transaction.
        /// </summary>
        public PagoService(Guid sessionID, IDbConnection connection)
            : this(sessionID, connection, null)
        { }

        /// <summary>
        /// No connection and no transaction.
        /// </summary>
        public PagoService(Guid sessionID)
            : this(sessionID, null)
        { }

        /// <summary>
        /// Internal parameterless form that uses Guid.Empty as the session ID.
        /// </summary>
        internal PagoService()
            : this(Guid.Empty)
        { }

        #region Document
        public override PagoInfo Create()
        {
            return new PagoInfo();
        }

        /// <summary>
        /// Lets the base load the header, then copies the payment columns out of DocInfo. Direct
        /// casts throw if a column is DBNull, while IdCorte and Observaciones use ToString and so
        /// become empty text. The payment type is loaded here because AbonarCuentasPorPagar and
        /// CancelarAbonoCuentasPorPagar read Pago.PagoTipo.IdOperacionTipo.
        /// </summary>
        public override PagoInfo GetDetail(string documentId)
        {
            PagoInfo doc = base.GetDetail(documentId);
            doc.FechaAfectacion = (DateTimeOffset)DocInfo["FechaAfectacion"];
            doc.Folio = (int)DocInfo["Folio"];
            doc.IdBeneficiario = (int)DocInfo["IdBeneficiario"];
            doc.IdPagoTipo = (int)DocInfo["IdPagoTipo"];
            doc.IdCaja = (int)DocInfo["IdCaja"];
            doc.IdChequera = (int)DocInfo["IdChequera"];
            doc.IdCorte = DocInfo["IdCorte"].ToString();
            doc.FolioCorte = (int)DocInfo["FolioCorte"];
            doc.FechaCNL = (DateTimeOffset)DocInfo["FechaCNL"];
            doc.FechaCobro = (DateTimeOffset)DocInfo["FechaCobro"];
            doc.Observaciones = DocInfo["Observaciones"].ToString();
            doc.IdDivisa = (int)DocInfo["IdDivisa"];
            doc.TipoCambio = (decimal)DocInfo["TipoCambio"];

            PagoTipoService pagoTipoSvc = new PagoTipoService(this.SessionID, this.Connection, this.Transaction);
            PagoTipoInfo pagoTipoInfo = new PagoTipoInfo();
            pagoTipoSvc.GetDetail(doc.IdPagoTipo, pagoTipoInfo);
            doc.PagoTipo = pagoTipoInfo;

            return doc;
        }

        /// <summary>
        /// After the base maps the lines, each line gets its full payable loaded from a new
        /// CuentaPorPagarService. DesglosarImpuestos then sees a non-empty CuentaPorPagar.Identity
        /// and does not reload it or recompute Proporcion.
        /// </summary>
        protected override void MapDetails(PagoInfo document, DataTable details)
        {
            base.MapDetails(document, details);

            foreach (PagoDetail PagDet in document.Details)
            {
                CuentaPorPagarService CXPsvc = new CuentaPorPagarService(SessionID, Connection, Transaction);
                PagDet.CuentaPorPagar = CXPsvc.GetDetail(PagDet.IdCuentaPorPagar);
            }
        }

        /// <summary>
        /// Order matters. DesglosarImpuestos must run first so the lines carry their SubTotal and
        /// Impuestos before the base saves them through UpdateDetail. The header parameters are
        /// added to SPUpdate before base.Update, which receives them. SaveImpuestos runs last and
        /// uses result, so the identity and FechaSys it writes are those that base.Update returned.
        /// </summary>
        public override PagoInfo Update(PagoInfo pago)
        {
            DesglosarImpuestos(pago);
            SPUpdate.Parameters.Add("@FechaAfectacion", DbType.DateTimeOffset).Value = pago.FechaAfectacion;
            SPUpdate.Parameters.Add("@Folio", DbType.Int32).Value = pago.Folio;
            SPUpdate.Parameters.Add("@IdBeneficiario", DbType.Int32).Value = pago.IdBeneficiario;
            SPUpdate.Parameters.Add("@IdPagoTipo", DbType.Int32).Value = pago.IdPagoTipo;
            SPUpdate.Parameters.Add("@IdCaja", DbType.Int32).Value = pago.IdCaja;
            SPUpdate.Parameters.Add("@IdChequera", DbType.Int32).Value = pago.IdChequera;
            SPUpdate.Parameters.Add("@FolioCorte", DbType.Int32).Value = pago.FolioCorte;
            SPUpdate.Parameters.Add("@FechaCNL", DbType.DateTimeOffset).Value = pago.FechaCNL;
            SPUpdate.Parameters.Add("@FechaCobro", DbType.DateTimeOffset).Value = pago.FechaCobro;
            SPUpdate.Parameters.Add("@Observaciones", DbType.String).Value = pago.Observaciones;
            SPUpdate.Parameters.Add("@SubTotal", DbType.Decimal).Value = pago.SubTotal;
            SPUpdate.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = pago.ImpuestosTrasladados;
            SPUpdate.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = pago.ImpuestosRetenidos;
            SPUpdate.Parameters.Add("@Total", DbType.Decimal).Value = pago.Total;
            SPUpdate.Parameters.Add("@IdDivisa", DbType.Int32).Value = pago.IdDivisa;
            SPUpdate.Parameters.Add("@TipoCambio", DbType.Decimal).Value = pago.TipoCambio;

            PagoInfo result = base.Update(pago);

            SaveImpuestos(result, pago.Impuestos);

            return result;
        }
        #endregion Document

        #region DocDetail
        public override PagoDetail CreateDetail()
        {
            return new PagoDetail();
        }

        protected override void UpdateDetail(PagoInfo document, PagoDetail docDetail)
        {
            if (docDetail.Importe != 0)
            {
                StoredProcedure spUpdateDet = new StoredProcedure("Treasury", "PagosDetUPD", Connection, Transaction);

                spUpdateDet.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = docDetail.ID;
                spUpdateDet.Parameters.Add("@IdPago", DbType.String).Value = document.Identity;
                spUpdateDet.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                spUpdateDet.Parameters.Add("@IdCuentaPorPagar", DbType.String).Value = docDetail.IdCuentaPorPagar;
                spUpdateDet.Parameters.Add("@FechaCuentaPorPagar", DbType.DateTime).Value = docDetail.FechaCuentaPorPagar;
                spUpdateDet.Parameters.Add("@Proporcion", DbType.Decimal).Value = docDetail.Proporcion;
                spUpdateDet.Parameters.Add("@Importe", DbType.Decimal).Value = docDetail.Importe;
                spUpdateDet.Parameters.Add("@SubTotal", DbType.Decimal).Value = docDetail.SubTotal;
                spUpdateDet.Parameters.Add("@ImpuestosTrasladados", DbType.Decimal).Value = docDetail.ImpuestosTrasladados;
                spUpdateDet.Parameters.Add("@ImpuestosRetenidos", DbType.Decimal).Value = docDetail.ImpuestosRetenidos;

                spUpdateDet.Execute();
                int IdPagoDet = (int)spUpdateDet.Parameters["@Id"].Value;
                SaveImpuestosDetail(document, IdPagoDet, docDetail.Impuestos);
            }
        }
        #endregion DocDetail

        /// <summary>
        /// Only the APPLY tag does anything. The payables are credited first, then the folio is
        /// assigned, then each line's contrarecibo is linked to this payment. Everything runs in
        /// the service's transaction.
        /// </summary>
        protected override void ApplyActivity(PagoInfo document, DocumentTypeInfo docType, Activity activity, Dictionary<string, object> options)
        {
            if (activity.Tag == "APPLY")
            {
                AbonarCuentasPorPagar(document);
                this.setFolio(document.Identity);

                foreach(PagoDetail pagoDet in document.Details)
                {
                    this.setPagoContrarecibo(pagoDet.IdContrareciboTit, document.Identity);
                }
            }
        }

        /// <summary>
        /// Undoes APPLY by posting a negated credit per line and unlinking each contrarecibo. The
        /// folio assigned during APPLY is left as it is.
        /// </summary>
        protected override void CancelActivity(PagoInfo document, DocumentTypeInfo docType, Activity activity)
        {
            if (activity.Tag == "APPLY")
            {
                CancelarAbonoCuentasPorPagar(document);

                foreach(PagoDetail pagoDet in document.Details)
                {
                    this.unSetPagoContrarecibo(pagoDet.IdContrareciboTit);
                }
            }
        }

        /// <summary>
        /// Computes each line's SubTotal and tax lines as a share of its payable. A line with
        /// Importe 0 is left untouched. A deleted line gets an empty tax list and nothing more.
        /// When the payable is not loaded yet, it is fetched, rejected if cancelled, and the line's
        /// Proporcion is reset to Importe / payable Total. Example: Importe 500 against a Total of
        /// 2000 gives Proporcion 0.25, so a payable SubTotal of 1600 becomes 400 on the line.
        /// </summary>
        private void DesglosarImpuestos(PagoInfo Pago)
        {
            CuentaPorPagarService CXPsvc = new CuentaPorPagarService(SessionID, Connection, Transaction);
            Pago.Details.ForEach(Detail =>
            {
                if (Detail.Importe != 0)
                {
                    Detail.Impuestos = new List<ImpuestoDetailInfo>();
                    CXPsvc = new CuentaPorPagarService(SessionID, Connection, Transaction);
                    if (Detail.State != ChangeState.DELETED)
                    {
                        if (Detail.CuentaPorPagar.Identity == "")
                        {
                            Detail.CuentaPorPagar = CXPsvc.GetDetail(Detail.IdCuentaPorPagar);
                            if (Detail.CuentaPorPagar.Status == DocumentStatus.CANCELADO)
                                throw new BusinessException("La cuenta por pagar que intenta pagar, esta cancelada");
                            //Los impuestos fueron recalculados, se debe modificar la proporción para mantener
                            //la misma base que las otras partidas
                            Detail.Proporcion = Detail.Importe / Detail.CuentaPorPagar.Total;
                        }
                        Detail.SubTotal = Detail.CuentaPorPagar.SubTotal * (Detail.Proporcion);

                        // The join runs over this payment line only, so each line picks up its
                        // payable's tax lines once, even when another line pays the same payable.
                        var Impuestos =
                                        (from a in
                                             (
                                                from PagDet in Pago.Details
                                                from CXPdet in PagDet.CuentaPorPagar.Details
                                                from i in CXPdet.Impuestos
                                                where ReferenceEquals(PagDet, Detail)
                                                select new { PagDet, CXPdet, i }
                                            )
                                         select new
                                         {
                                             Impuesto = a.i.Impuesto,
                                             TipoAplicacion = a.i.TipoAplicacion,
                                             TipoFactor = a.i.TipoFactor,
                                             Clasificacion = a.i.Clasificacion,
                                             Cantidad = a.CXPdet.Cantidad,
                                             Base = a.i.Base,
                                             Proporcion = a.PagDet.Proporcion,
                                             TasaOCuota = a.i.TasaOCuota
                                         }).GroupBy
                                        (i => new
                                        {
                                            Impuesto = i.Impuesto,
                                            IdImpuesto = i.Impuesto.Identity,
                                            TipoAplicacion = i.TipoAplicacion,
                                            TipoFactor = i.TipoFactor,
                                            TasaOCuota = i.TasaOCuota,
                                            Clasificacion = i.Clasificacion
                                        }
                                        ).Select(g => new { g.Key.Impuesto, g.Key.IdImpuesto, g.Key.TipoAplicacion, g.Key.TipoFactor, g.Key.TasaOCuota, g.Key.Clasificacion, Base = (g.Sum(x => x.Base * x.Cantidad)), IDs = g.ToList() });
                        // Each group is one distinct tax (tax, application type, factor type,
                        // rate, classification) across the payable's lines, and its Base is the
                        // sum of tax base × quantity. Example: IVA 16% on base 100 × 3 plus base
                        // 50 × 2 gives 400.
                        foreach (var impuesto in Impuestos)
                        {
                            ImpuestoDetailInfo im = new ImpuestoDetailInfo();
                            im.IdImpuesto = impuesto.IdImpuesto;
                            // Scales the payable's grouped base to this line's share. Continuing
                            // the examples, 400 × 0.25 gives 100. Importe is not set here; it is
                            // read from the ImpuestoDetailInfo itself when saved.
                            im.Base = impuesto.Base * Detail.Proporcion;
                            im.Impuesto = impuesto.Impuesto;
                            im.TipoFactor = impuesto.TipoFactor;
                            im.TasaOCuota = impuesto.TasaOCuota;
                            im.Clasificacion = impuesto.Clasificacion;
                            im.TipoAplicacion = impuesto.TipoAplicacion;
                            var X = im.Importe;
                            Detail.Impuestos.Add(im);
                        }
                    }
                }
            });
        }

        private void SaveImpuestosDetail(PagoInfo document, int idPagoDetail, List<ImpuestoDetailInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure spUpdateImpDet = new StoredProcedure("Treasury", "PagosImpuestosDetUPD", Connection, Transaction);

                    spUpdateImpDet.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spUpdateImpDet.Parameters.Add("@IdPagoDet", DbType.Int32).Value = idPagoDetail;
                    spUpdateImpDet.Parameters.Add("@IdPago", DbType.String).Value = document.Identity;
                    spUpdateImpDet.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    spUpdateImpDet.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    spUpdateImpDet.Parameters.Add("@Base", DbType.Decimal).Value = i.Base;
                    spUpdateImpDet.Parameters.Add("@TipoFactor", DbType.String).Value = i.TipoFactor;
                    spUpdateImpDet.Parameters.Add("@TasaOCuota", DbType.String).Value = i.TasaOCuota;
                    spUpdateImpDet.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    spUpdateImpDet.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    spUpdateImpDet.Parameters.Add("@Clasificacion", DbType.String).Value = i.Clasificacion;
                    spUpdateImpDet.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar los impuestos de la partida de pago. "+ document.Identity, ex);
            }
        }
        /// <summary>
        /// Writes the header-level tax summary, one PagosImpuestosUPD call per ImpuestoResumenInfo,
        /// storing only tax, amount and application type. Errors are wrapped the same way as in
        /// SaveImpuestosDetail.
        /// </summary>
        private void SaveImpuestos(PagoInfo document, List<ImpuestoResumenInfo> impuestos)
        {
            try
            {
                impuestos.ForEach(i =>
                {
                    StoredProcedure spUpdateImp = new StoredProcedure("Treasury", "PagosImpuestosUPD", Connection, Transaction);

                    spUpdateImp.Parameters.Add("@ID", DbType.Int32, ParameterDirection.InputOutput).Value = 0;
                    spUpdateImp.Parameters.Add("@IdPago", DbType.String).Value = document.Identity;
                    spUpdateImp.Parameters.Add("@FechaSys", DbType.DateTime).Value = document.FechaSys;
                    spUpdateImp.Parameters.Add("@IdImpuesto", DbType.Int32).Value = i.Impuesto.Identity;
                    spUpdateImp.Parameters.Add("@Importe", DbType.Decimal).Value = i.Importe;
                    spUpdateImp.Parameters.Add("@TipoAplicacion", DbType.String).Value = i.TipoAplicacion;
                    spUpdateImp.Execute();
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al guardar el resumen de impuestos del pago: " + document.Identity, ex);
            }
        }
        /// <summary>
        /// Reads the stored tax lines of a payment, keyed by identity and FechaSys, and fills in
        /// each tax definition from ImpuestoService's cache. The rows are then handed out to the
        /// lines by matching IdDetail to each line's ID; a line with no match gets an empty list,
        /// not null.
        /// </summary>
        private void LoadImpuestosDetail(PagoInfo Pago)
        {
            try
            {
                FunctionSQL fxPagImpuestosDetail = new FunctionSQL("Treasury", "fxPagosImpuestosDetail", this.Connection, Transaction);
                fxPagImpuestosDetail.Parameters.Add("@IdPago", DbType.String).Value = Pago.Identity;
                fxPagImpuestosDetail.Parameters.Add("@FechaSys", DbType.DateTime).Value = Pago.FechaSys;
                var TablaImpuestos = fxPagImpuestosDetail.GetTable();
                var Impuestos = DataTableUtils.ToList<ImpuestoDetailInfo>(TablaImpuestos);
                Impuestos.ForEach(i =>
                {
                    ImpuestoService impSvc = new ImpuestoService(this.SessionID, this.Connection, this.Transaction);
                    i.Impuesto = impSvc.GetDetailFromCache(i.IdImpuesto);
                });

                Pago.Details.ForEach(detail =>
                {
                    detail.Impuestos = Impuestos.FindAll(i => i.IdDetail == detail.ID);
                });
            }
            catch (Exception ex)
            {
                throw new BusinessException("Error al cargar el detalle de impuestos del Pago: " + Pago.Identity, ex);
            }
        }

        /// <summary>
        /// Posts one credit per payment line to its payable's account statement for the line's
        /// Importe, using today's date for both date arguments and the operation type from the
        /// loaded payment type. The payable's text and numeric references travel with the entry,
        /// and the payment identity is passed as the source document.
        /// </summary>
        private void AbonarCuentasPorPagar(PagoInfo Pago)
        {
            foreach (PagoDetail PagDet in Pago.Details)
            {
                CuentaPorPagarService CXPsvc = new CuentaPorPagarService(SessionID, Connection, Transaction);
                CXPsvc.AbonoEstadoCuenta(DateTime.Today, Pago.PagoTipo.IdOperacionTipo, PagDet.IdCuentaPorPagar,
                    Pago.IdBeneficiario, PagDet.CuentaPorPagar.ReferenciaAlf, PagDet.CuentaPorPagar.ReferenciaNum
                    , PagDet.Importe, Pago.Identity, DateTime.Today);
            }
        }
        /// <summary>
        /// Same entries as AbonarCuentasPorPagar with the amount multiplied by -1, so cancelling
        /// adds offsetting movements and the original credits stay in the statement. Example: a 500
        /// credit is offset by a -500 one.
        /// </summary>
        private void CancelarAbonoCuentasPorPagar(PagoInfo Pago)
        {
            foreach (PagoDetail PagDet in Pago.Details)
            {
                CuentaPorPagarService CXPsvc = new CuentaPorPagarService(SessionID, Connection, Transaction);
                CXPsvc.AbonoEstadoCuenta(DateTime.Today, Pago.PagoTipo.IdOperacionTipo, PagDet.IdCuentaPorPagar,
                    Pago.IdBeneficiario, PagDet.CuentaPorPagar.ReferenciaAlf, PagDet.CuentaPorPagar.ReferenciaNum
                    , (-1 * PagDet.Importe) , Pago.Identity, DateTime.Today);
            }
        }

        /// <summary>
        /// A separate public path that asks CuentaPorPagarService to cancel the statement credit of
        /// each line, passing the payable, the payment identity and its FechaSys. It does nothing
        /// when the payment is already CANCELADO.
        /// </summary>
        public void CancelarAbonarCuentasPorPagar(PagoInfo Pago)
        {
            if (Pago.Status != DocumentStatus.CANCELADO)
            {
                foreach (PagoDetail PagDet in Pago.Details)
                {
                    CuentaPorPagarService CXPsvc = new CuentaPorPagarService(SessionID, Connection, Transaction);
                    CXPsvc.CancelarAbonoEstadoCuenta(PagDet.CuentaPorPagar, Pago.Identity, Pago.FechaSys);
                }
            }
        }

        private void EstablecerFolio(PagoInfo pago)
        {
        }
    }
}
